/*
 * Shows a smart card's details and the state of one selected PIN and its PUK, with buttons to
 * change, activate, unlock, reset or enter that PIN. The constructor takes the PIN and PUK IDs
 * from the global pin list, and the tab control switches between the first pair and the second
 * pair of that list. Setting Card, each action button and a tab switch all end in updateUI.
 * updateUI labels the buttons with PIN names, then fills in the card info and runs setPin on the
 * UI thread. setPin reads both retry counters, picks which buttons are visible, and tags the
 * change button so its click handler knows whether to activate a null PIN or change a normal one.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using libSmartCard;
using libSmartCard.UI;
using libSmartCard.Utility;


namespace HBASMC
{
    public partial class ucManageCard : UserControl
    {
        /// <summary>
        /// Status level shown next to the PIN and PUK texts; setPinInfo and setPukInfo map each
        /// level to one of three icons.
        /// </summary>
        private enum pinstate
        {
            OK,
            Warning,
            Locked
        }

        /// <summary>
        /// Currently selected PIN and PUK IDs. The constructor and tab switches replace them from
        /// GlobalPins. The PIN ID values 1 and 129 decide whether setPin and the click handlers use
        /// the first-tab buttons and HBA names or the second-tab buttons and SigG names.
        /// </summary>
        private byte myPinID =1;
        private byte myPukID=2;

        SmartCard myCard;
        SmartCard_HBA_Base myHBACard;
        libSmartCard.UI.mL myLanguage;
        libSmartCard.Utility.GlobalPins myGlobals;


        public ucManageCard(libSmartCard.UI.mL language,libSmartCard.Utility.GlobalPins Globals)
        {
            InitializeComponent();
            myLanguage = language;
            myGlobals = Globals;
            // With an empty pin list the tabs are hidden and the IDs keep their defaults of 1 and
            // 2.
            if (Globals.Pins.Count==0)
            {
                metroTabControlPins.Visible = false;//we do not need the pinchangetabs.
            }
            else
            {
                if (myGlobals.Pins.Count <= 2)//for up to two pins we do not need to show the second tab
                {
                    //as we only display pins, not puks
                    //we do only need the first tab
                    metroTabControlPins.TabPages.RemoveAt(1);

                }
                metroTabControlPins.Visible = true;
                // The first pair in the list is the default selection: the PIN at index 0 and its
                // PUK at index 1.
                myPinID = myGlobals.Pins[0].IDAsByte;
                myPukID = myGlobals.Pins[1].IDAsByte;
                // If this raises SelectedIndexChanged, the handler reads the same first pair
                // again, and updateUI returns at once because no card has been set yet.
                metroTabControlPins.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Setting a card refreshes the whole view. For a card that is not an HBA card, updateUI
        /// returns early and leaves the view as it was.
        /// </summary>
        public SmartCard Card { set {
                myCard = value;
                // Any HBA card class, subclasses included; another card type clears the HBA card.
                myHBACard = myCard as SmartCard_HBA_Base;
                // A new card is read with its own number.
                myCardInfo.CardNumber = "";
                updateUI();
            }
        }

        private string FBZString { get { return myLanguage.getOrNot("fbz"); } }
        public string UseCountString { get { return myLanguage.getOrNot("usecount"); } }

        public string NullPINString { get { return myLanguage.getOrNot("nullpin"); } }

        private string CardNumber { set { myCardInfo.CardNumber = value; } }
        private string ReaderName { set { myCardInfo.ReaderName = value; } }

        private string CardType { set { myCardInfo.CardType = value; } }

        private void ucManageCard_Load(object sender, EventArgs e)
        {
            
        }

        void updateUI()
        {
            // No part of the view, not even the card info, is refreshed without an HBA card,
            // because every caption needs getPinName.
            if (myHBACard == null) return;
            // The wait cursor stays on until the card info and PIN state have been read; the last
            // line of this method resets it.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            // The card number is read from the card only once per card, while the field is still
            // empty. The Card setter empties it. Later calls reuse the cached value in every
            // getPinName lookup below.
            if (myCardInfo.CardNumber == "")
            {
                myCardInfo.CardNumber = myHBACard.getCardNumber();
            }
           
            // "%%%" in each localized caption is replaced by a PIN name. The first tab's buttons
            // always get the HBA name and the second tab's buttons the SigG name, whichever tab is
            // selected. The last argument false asks for the PIN's name; true is used where the
            // PUK is named.
            bPinChange.Text = myLanguage.getOrNot("pin_change").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false));
            bPinReset.Text = myLanguage.getOrNot("pin_unlock").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false));
            bEnterPin.Text = myLanguage.getOrNot("pin_enter").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false));
            bPinFBZReset.Text = myLanguage.getOrNot("pin_fbzreset").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false));
            bPinChange2.Text = myLanguage.getOrNot("pin_change").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false));
            bPinReset2.Text = myLanguage.getOrNot("pin_unlock").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false));
            metroTabControlPins.TabPages[0].Text = myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false);
            // The second tab exists only when the constructor found more than two pins.
            if (metroTabControlPins.TabPages.Count > 1)
            {
                metroTabControlPins.TabPages[1].Text = myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false);
            }
            
            // Card info is filled in before the PIN state, and both steps catch their own errors,
            // so the cursor reset below still runs.
            setCardInfo();
            setPinChange();
            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        private void setCard()
        {
            if (myCard==null)
            {
                // Placeholder texts for the no-card case.
                CardNumber = "keine Karte gefunden";
                ReaderName = "---";
                CardType = "";
            }
            else
            {
                // Reads the number from the card again and writes it over the value that updateUI
                // cached.
                CardNumber = myCard.getCardNumber();
                ReaderName = myCard.Reader;
                CardType = myCard.getCardType();
            }
        }

        void setCardInfo()
        {
            try
            {

                // When called off the UI thread, Invoke runs setCard on the UI thread and waits
                // for it. Exceptions from either path reach the catch and are shown in a message
                // box, not passed to the caller.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        setCard();
                    }));
                }
                else
                {
                    setCard();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// An unknown state only sets the text and keeps the previous icon; setPukInfo works the
        /// same way for the PUK line.
        /// </summary>
        void setPinInfo(string text, pinstate p)
        {
            myPinInfo.Text = text;
            switch (p)
            {

                case pinstate.OK:
                    myPinInfo.Icon = Properties.Resources.emblem_default;
                    break;
                case pinstate.Warning:
                    myPinInfo.Icon = Properties.Resources.emblem_important_yellow;
                    break;
                case pinstate.Locked:
                    myPinInfo.Icon = Properties.Resources.emblem_important_red;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Warning once only one try remains, for example "1/3", and Locked at 0.
        /// </summary>
        static pinstate stateOf(int iRetryCount)
        {
            // Traced: a PIN at 3/3 or a PUK at 10/10 is OK, 1 is Warning, and 0 or a negative
            // count is Locked.
            return iRetryCount > 1 ? pinstate.OK : iRetryCount > 0 ? pinstate.Warning : pinstate.Locked;
        }

        void setPukInfo(string text, pinstate p)
        {
            myPukInfo.Text = text;
            switch (p)
            {
                case pinstate.OK:
                    myPukInfo.Icon = Properties.Resources.emblem_default;
                    break;
                case pinstate.Warning:
                    myPukInfo.Icon = Properties.Resources.emblem_important_yellow;
                    break;
                case pinstate.Locked:
                    myPukInfo.Icon = Properties.Resources.emblem_important_red;
                    break;
                default:
                    break;
            }
        }

        void setPin()
        {
            // Without a card, the PIN line shows "---" as locked and only the first-tab change
            // button is disabled.
            if (myCard == null)
            {
                setPinInfo("---",pinstate.Locked);
                bPinChange.Enabled = false;
                return;
            }
            // Both counters are read fresh on every refresh, so the status after a change, unlock
            // or login comes straight from the card.
            PinStatus SD_PinStatus = myCard.getPinStatus(myPinID);
            PinStatus SD_PukStatus = myCard.getPinStatus(myPukID);

            Button bReset = null;
            Button bChange = null;
            Button bFBZReset = null;
            // PIN ID 1 selects the first-tab buttons, including the FBZ reset button, and the HBA
            // names.
            if (myPinID==1)
            {
                bReset = bPinReset;
                bChange = bPinChange;
                bFBZReset = bPinFBZReset;
                if (SD_PinStatus.NullPin)
                {
                    setPinInfo(myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false) + ": " + NullPINString, pinstate.Locked);
                    bChange.Text = myLanguage.getOrNot("pin_transport").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false));
                    // While the PIN is still a null PIN, the PUK line is hidden and the change
                    // button's caption becomes the transport text.
                    myPukInfo.Visible = false;
                }
                else
                {
                    myPukInfo.Visible = true;
                    if (SD_PukStatus.Found)
                    {
                        // The PUK counter is shown out of 10 and the PIN counter out of 3.
                        setPukInfo(myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, true) + ": " + UseCountString + " " + SD_PukStatus.RetryCount + "/10", stateOf(SD_PukStatus.RetryCount));
                        myPukInfo.Visible = true;
                    } else
                    {
                        myPukInfo.Visible = false;
                    }
                    setPinInfo(myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false) + ": " + FBZString + " " + SD_PinStatus.RetryCount + "/3", stateOf(SD_PinStatus.RetryCount));
                }
                      
            }
            // PIN ID 129 selects the second-tab buttons. This tab has no FBZ reset button, so the
            // later steps skip it through the null check.
            if (myPinID == 129)
            {
                bReset = bPinReset2;
                bChange = bPinChange2;
                bFBZReset = null;
                if (SD_PinStatus.NullPin)
                {
                    setPinInfo(myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false) + ": " + NullPINString, pinstate.Locked);
                    bChange.Text = myLanguage.getOrNot("pin_transport").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false));
                    myPukInfo.Visible = false;
                }
                else
                {

                    if (SD_PukStatus.Found)
                    {
                        myPukInfo.Visible = true;
                        setPukInfo(myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, true) + ": " + UseCountString + " " + SD_PukStatus.RetryCount + "/10", stateOf(SD_PukStatus.RetryCount));
                    }
                    else
                    {
                        myPukInfo.Visible = false;
                    }

                    setPinInfo(myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false) + ": " + FBZString + " " + SD_PinStatus.RetryCount + "/3", stateOf(SD_PinStatus.RetryCount));
                }
                
            }
            // For any other PIN ID no button set was chosen, so the status texts may be left as
            // they were and no button is touched.
            if (bChange == null || bReset == null) return;
            if (!SD_PinStatus.Found)
            {
                // When the PIN is not on the card, every action for it is hidden. The status text
                // reuses the unlock caption with the selected PIN's name.
                setPinInfo(myLanguage.getOrNot("pin_unlock").Replace("%%%", myHBACard.getPinName(myCardInfo.CardNumber, myPinID == 129 ? AppIDs.SigG : AppIDs.HBA, false)), pinstate.Locked);
                bReset.Enabled = false;
                bReset.Visible = false;

                bChange.Enabled = false;
                bChange.Visible = false;
                if (myPinID==1)
                {
                    bEnterPin.Visible = false;
                } else if(myPinID==129)
                {
                    bPinEnter2.Visible = false;
                }
                return;
            }

            // A null PIN offers only the change button. The "NULLPIN" tag makes bPinChange_Click
            // run the activation dialog instead of a normal change.
            if (SD_PinStatus.NullPin)
            {
                bChange.Enabled = true;
                bChange.Tag = "NULLPIN";
                bReset.Enabled = false;
                bReset.Visible = false;
                if (bFBZReset!=null)
                {
                    bFBZReset.Visible = false;
                    bFBZReset.Enabled = false; 
                }
                if (myPinID == 1)
                {
                    bEnterPin.Visible = false;
                }
                else if (myPinID == 129)
                {
                    bPinEnter2.Visible = false;
                }
                return;

            }

            
            // A locked PIN offers only unlock, plus FBZ reset on the first tab. Changing and
            // entering are hidden until the card reports the PIN as not locked.
            if (SD_PinStatus.Locked)
            {
                bReset.Enabled = true;
                bReset.Visible = true;
                if (bFBZReset != null)
                {
                    bFBZReset.Enabled = true;
                    bFBZReset.Visible = true;
                }
                

                bChange.Enabled = false;
                bChange.Visible = false;
                if (myPinID == 1)
                {
                    bEnterPin.Visible = false;
                }
                else if (myPinID == 129)
                {
                    bPinEnter2.Visible = false;
                }
                return;

            }
            // Normal state: only change is offered. Clearing the tag makes the next click a normal
            // change even if the PIN was a null PIN before.
            bReset.Enabled = false;
            bReset.Visible = false;
            bChange.Enabled = true;
            bChange.Tag = null;
            bChange.Visible = true;
            // Both enter buttons are hidden here whichever tab is selected, and no step in setPin
            // makes them visible again.
            bEnterPin.Visible = false;
            bPinEnter2.Visible = false;
            if (bFBZReset!=null)
            {
                bFBZReset.Enabled = false;
                bFBZReset.Visible = false;
            }
            

        }

        void setPinChange()
        {
            try
            {

                // Same UI-thread and error handling as setCardInfo, here for the PIN state.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        setPin();
                    }));
                }
                else
                {
                    setPin();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }



        /// <summary>
        /// Shared by the change buttons of both tabs. The selected PIN ID, not the clicked button,
        /// decides which PIN name is passed to the dialog.
        /// </summary>
        private void bPinChange_Click(object sender, EventArgs e)
        {
            libSmartCard.Utility.PinRuleReturnValue rv;
            libSmartCard.UI.UIFunctions.LoginReturn ret;

            // The tag that setPin set tells this handler whether the PIN still has to be
            // activated; this branch passes the extra "transport" argument to doPinChange.
            if(((Button)sender).Tag!=null && ((Button)sender).Tag.ToString() == "NULLPIN")
            {
                if (myPinID==129)
                {
                    ret = libSmartCard.UI.UIFunctions.doPinChange(this.myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false), myCard, 6, 8, false, "transport", null,true, out rv);
                } else
                {
                    ret = libSmartCard.UI.UIFunctions.doPinChange(this.myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false), myCard, 6, 8, false, "transport", null, true, out rv);
                }
                // LoggedIn reports success, and Cancelled closes without any message.
                if (ret == libSmartCard.UI.UIFunctions.LoginReturn.LoggedIn)
                    MessageBox.Show("Aktivierung der Pin wurde durchgeführt.",
                        "Erfolgreich", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                else
                if (ret != libSmartCard.UI.UIFunctions.LoginReturn.Cancelled)
                {
                    string errMSG = "";
                    // Results with no case here leave errMSG empty, so the error box shows only
                    // the general failure line.
                    switch (ret)
                    {
                        case libSmartCard.UI.UIFunctions.LoginReturn.WrongTry:
                            errMSG = myLanguage.get("WrongTry");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.Locked:
                            errMSG = myLanguage.get("locked");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.CardRemoved:
                            errMSG = myLanguage.get("CardRemoved");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.ConnError:
                            errMSG = myLanguage.get("ConnError");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.PinVerifyError:
                            errMSG = myLanguage.get("PinVerifyError");
                            break;
                    }
                    MessageBox.Show("Aktivierung der Pin ist fehlgeschlagen. " + Environment.NewLine + errMSG,
                        "Fehler", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            } else
            {
                if (myPinID == 129)
                {
                    ret = libSmartCard.UI.UIFunctions.doPinChange(this.myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false), myCard, 6, 8, false, null, true, out rv);
                } else
                {
                    ret = libSmartCard.UI.UIFunctions.doPinChange(this.myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false), myCard, 6, 8, false, null, true, out rv);
                }
                if (ret == libSmartCard.UI.UIFunctions.LoginReturn.LoggedIn)
                    MessageBox.Show("Änderung der Pin wurde durchgeführt.",
                        "Erfolgreich", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                else
                if (ret != libSmartCard.UI.UIFunctions.LoginReturn.Cancelled)
                {
                    string errMSG = "";
                    switch (ret)
                    {
                        case libSmartCard.UI.UIFunctions.LoginReturn.WrongTry:
                            errMSG = myLanguage.get("WrongTry");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.Locked:
                            errMSG = myLanguage.get("locked");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.CardRemoved:
                            errMSG = myLanguage.get("CardRemoved");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.ConnError:
                            errMSG = myLanguage.get("ConnError");
                            break;
                        case libSmartCard.UI.UIFunctions.LoginReturn.PinVerifyError:
                            errMSG = myLanguage.get("PinVerifyError");
                            break;
                    }
                    MessageBox.Show("Ändern der Pin ist fehlgeschlagen. " + Environment.NewLine + errMSG,
                        "Fehler", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            // Refreshes the view after any outcome, so the new retry counts and button state are
            // shown.
            updateUI();
        }

        /// <summary>
        /// Shared by bPinReset, bPinReset2 and bPinFBZReset; the sender's tag decides whether the
        /// FBZ variant runs.
        /// </summary>
        private void bPinReset_Click(object sender, EventArgs e)
        {
            // Starting from Cancelled means that a PIN ID other than 1 or 129 calls no dialog and
            // shows no message.
            libSmartCard.UI.UIFunctions.LoginReturn ret = libSmartCard.UI.UIFunctions.LoginReturn.Cancelled;
            // Among the buttons wired to this handler, only bPinFBZReset carries the "FBZ" tag, so
            // the other two run a plain unlock.
            bool useFBZ = ((Button)sender).Tag != null && (((Button)sender).Tag.ToString() == "FBZ");
            PinRuleReturnValue rv;

            if(myPinID==1)
            {
                // Passes both the PIN's name and its PUK's name (last argument true), because the
                // reset dialog names both.
                ret = libSmartCard.UI.UIFunctions.doPinResetHBA(
                    myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false), myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, true), myCard, 6, 8, 6, 8,false,null, true, out rv,useFBZ);
            }
            else if (myPinID==129) {
                ret = libSmartCard.UI.UIFunctions.doPinResetHBA(
                    myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false), myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, true), myCard, 6, 8, 6, 8, false, null, true, out rv, useFBZ);
            }
            if (ret == libSmartCard.UI.UIFunctions.LoginReturn.LoggedIn)
                MessageBox.Show("Freischalten der Pin wurde durchgeführt.",
                    "Erfolgreich", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            else
            if (ret != libSmartCard.UI.UIFunctions.LoginReturn.Cancelled)
            {
                string errMSG = "";
                switch (ret)
                {
                    case libSmartCard.UI.UIFunctions.LoginReturn.WrongTry:
                        errMSG = myLanguage.get("WrongTry");
                        break;
                    case libSmartCard.UI.UIFunctions.LoginReturn.Locked:
                        errMSG = myLanguage.get("locked");
                        break;
                    case libSmartCard.UI.UIFunctions.LoginReturn.CardRemoved:
                        errMSG = myLanguage.get("CardRemoved");
                        break;
                    case libSmartCard.UI.UIFunctions.LoginReturn.ConnError:
                        errMSG = myLanguage.get("ConnError");
                        break;
                    case libSmartCard.UI.UIFunctions.LoginReturn.PinVerifyError:
                        errMSG = myLanguage.get("PinVerifyError");
                        break;
                }
                MessageBox.Show("Freischalten der Pin ist fehlgeschlagen. Der Grund war:" + Environment.NewLine + errMSG,
                    "Fehler", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            updateUI();
        }

        /// <summary>
        /// Tab 0 selects the first PIN/PUK pair and any other tab selects the third and fourth
        /// entries. The second tab exists only when more than two pins are configured.
        /// </summary>
        private void metroTabControlPins_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (metroTabControlPins.SelectedIndex==0)
            {
                myPinID = myGlobals.Pins[0].IDAsByte;
                myPukID = myGlobals.Pins[1].IDAsByte;
            }
            else
            {
                myPinID = myGlobals.Pins[2].IDAsByte;
                myPukID = myGlobals.Pins[3].IDAsByte;
            }
            updateUI();
        }

        /// <summary>
        /// Also used by the second tab's enter button. Any result other than LoggedIn, including a
        /// cancelled dialog, shows the failure message.
        /// </summary>
        private void bEnterPin_Click(object sender, EventArgs e)
        {
            libSmartCard.UI.UIFunctions.LoginReturn ret = libSmartCard.UI.UIFunctions.LoginReturn.Cancelled;
            PinRuleReturnValue rv;
            if (myPinID==1)
            { ret = libSmartCard.UI.UIFunctions.doPinLogin(this.myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.HBA, false), myCard, 6, 8,null, true, out rv); }
            else if(myPinID==129)
            {
                ret = libSmartCard.UI.UIFunctions.doPinLogin(this.myPinID, myHBACard.getPinName(myCardInfo.CardNumber, AppIDs.SigG, false), myCard, 6, 8, null, true, out rv);
            }
            if (ret == libSmartCard.UI.UIFunctions.LoginReturn.LoggedIn)
                MessageBox.Show("Login mit Pin wurde durchgeführt.",
                    "Erfolgreich", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            else
            {
                MessageBox.Show("Login nicht erfolgreich.",
                    "Fehler", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            updateUI();

        }

        private void metroTabControlPins_DrawItem(object sender, DrawItemEventArgs e)
        {
            
        }

        /// <summary>
        /// Forwards to bEnterPin_Click, which chooses the PIN from myPinID and not from the button.
        /// </summary>
        private void bPinEnter2_Click(object sender, EventArgs e)
        {
            bEnterPin_Click(sender, e);
        }
    }
}
