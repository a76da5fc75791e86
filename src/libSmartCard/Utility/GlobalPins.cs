using System;
using System.Collections.Generic;
using System.Data;

namespace libSmartCard.Utility
{
	/// <summary>
	/// This class contains all GlobalPins for one TCOS-Version
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
	public class GlobalPins
	{
        /// <summary>
        /// All Known Applications on Card
        /// </summary>
        public Applications[] myApplications;

		/// <summary>
		/// List of Global Pins
		/// </summary>
        public List<PinInfo> Pins = new List<PinInfo>();

		/// <summary>
		/// List of Global CrKeys
		/// </summary>
        public List<CRKeyInfo> GlobalCRKeys = new List<CRKeyInfo>();

		/// <summary>
		/// constructor
		/// </summary>
		public GlobalPins(DataSet dsTemp, Applications[] Apps, Int32 TCOSMajorVersion, Int32 TCOSMinorVersion )
		{
            // Scans every product row against every card application. A product matches when its
            // AID (compared case-insensitively) and major version agree with the card, and for
            // TCOS 3 and above its minor version must also agree.
            myApplications = Apps;

			// loop through all product
            foreach (DataRow pRow in dsTemp.Tables["Product"].Rows)
			{
				// check if this has the right id, the right tcos version and exists global pins
                Int32 ProductId = (Int32)pRow["Product_Id"];

				// check if matches TCOS Version
				foreach(Applications myApp in myApplications)
				{
                    // Missing tcos or minor columns read as 0, so such a row can match only a card
                    // that reports 0.
                    Int32 TCOSVersion = 0;
                    Int32 MinorVersion = 0;
                    String AID = "";
					// Look for Known tags
                    if (pRow["tcos"] != System.DBNull.Value)
                        TCOSVersion = Convert.ToInt32((String)pRow["tcos"]);

                    // The minor value is parsed as a string; a non-string or non-numeric cell
                    // throws.
                    if (pRow.Table.Columns.Contains("minor") && pRow["minor"] != System.DBNull.Value)
                       MinorVersion = Convert.ToInt32((String)pRow["minor"]);

                    if (pRow.Table.Columns.Contains("aid") && pRow["aid"] != System.DBNull.Value)
                        AID = ((String)pRow["aid"]).ToUpper();

					// Check if match wit file
                    if (AID == myApp.AID.ToUpper() && TCOSVersion==TCOSMajorVersion)
					{
						// Special Test for TCOS2-Cards
						// TCOS2-Cards doesn't have minor version flag
						// TCOS1 Cards have nearly equaly apps
						// => we say if not tcos3, then accept old cards
                        if (MinorVersion == TCOSMinorVersion || TCOSVersion<3)
						{
							// Yeah this seems to be a product for this card read out all pins and 
							// crkeys for that
                            foreach (DataRow pinRow in dsTemp.Tables["Pin"].Rows)
							{
                                // Pin rows are linked by Product_Id; the pin's ID, name, maxlen
                                // and minlen are required and throw when null.
                                if ((Int32)pinRow["Product_Id"] == ProductId)
								{
									PinInfo PI = new PinInfo();
                                    // This default is kept when the product row has no nullpin
                                    // value.
                                    PI.NullPin = "000000000000";
                                    if (pRow.Table.Columns.Contains("nullpin") && pRow["nullpin"] != System.DBNull.Value)
                                        PI.NullPin = (String)pRow["nullpin"];
                                    PI.AID = (String)pRow["aid"];
                                    
									// Read out the Details
									
									PI.ID = (String)pinRow["id"];
									PI.AppName = (String)pRow["name"];
									PI.MaxLen = Convert.ToInt32((String)pinRow["maxlen"]);
                                    PI.MinLen = Convert.ToInt32((String)pinRow["minlen"]);
									PI.Name = (String)pinRow["name"];

									// Optional Fields

                                    if (pinRow.Table.Columns.Contains("resetby") && pinRow["resetby"] != System.DBNull.Value)
                                        PI.ResetBy = (String)pinRow["resetby"];

                                    if (pinRow.Table.Columns.Contains("resetbycr") && pinRow["resetbycr"] != System.DBNull.Value)
                                        PI.ResetByCR = (String)pinRow["resetbycr"];
                                    
									// static Resets are always reset by PUK
									
                                     if (pinRow.Table.Columns.Contains("staticReset") && pinRow["staticReset"] != System.DBNull.Value)
									 {
										// A static reset pins the reset name to PUK, but the
										// ResetBy loop below can overwrite it when ResetBy is also
										// set.
										PI.StaticResetPUK = Boolean.Parse(pinRow["staticReset"].ToString());
										if (PI.StaticResetPUK)
											PI.ResetbyName = "PUK";
									 }
                                     if (pinRow.Table.Columns.Contains("pukfile") && pinRow["pukfile"] != System.DBNull.Value)
                                         PI.PukFile = (String)pinRow["pukfile"];

                                     PI.GlobalPin=false;
                                     // Global is taken from the product row, so every pin of a
                                     // product shares one flag; only the text TRUE, in any case,
                                     // sets it.
                                     if (pRow.Table.Columns.Contains("global") && pRow["global"] != System.DBNull.Value)
                                         PI.GlobalPin = ((String)pRow["global"]).ToUpper()=="TRUE";
                                     
									Pins.Add(PI);
								}

							}

                             // The CRKey table is optional; every key read from it is marked
                             // global.
                             if (dsTemp.Tables.Contains("CRKey"))
                             {
                                 // Read all CRkeys
                                 foreach (DataRow crkeyRow in dsTemp.Tables["CRKey"].Rows)
                                 {
                                     if ((Int32)crkeyRow["Product_Id"] == ProductId)
                                     {
                                         CRKeyInfo CRI = new CRKeyInfo();
                                         CRI.AID = (String)pRow["aid"];

                                         // Read out the Details

                                         CRI.ID = (String)crkeyRow["id"];
                                         CRI.Keylen = (String)crkeyRow["keylen"];
                                         CRI.Name = (String)crkeyRow["name"];
                                         CRI.KeyDFile = (String)crkeyRow["keydfile"];
                                         CRI.KeyFile = (String)crkeyRow["keyfile"];

                                         CRI.GlobalKey = true;
                                         GlobalCRKeys.Add(CRI);
                                     }
                                 }
                             }

							// Fill Names for ResetBy
							foreach (PinInfo pinTemp in Pins)
							{
								// This runs over all pins collected so far, so earlier products'
								// pins are resolved again, in their own application first. An ID
								// with no matching entry leaves the name as it is.
								PinInfo resetPin = Pins.Find(p => p.ID == pinTemp.ResetBy && p.AID == pinTemp.AID) ?? getPinInfoByPinId(pinTemp.ResetBy);
								if (pinTemp.ResetBy != "" && resetPin != null)
									pinTemp.ResetbyName = resetPin.Name;

								CRKeyInfo resetKey = getCRKeyInfoByKeyId(pinTemp.ResetByCR);
								if (pinTemp.ResetByCR != "" && resetKey != null)
									pinTemp.ResetbyCRName = resetKey.Name;
							}
						}
					}
				}
			}

		}



		/// <summary>
		/// get a pin by its ID
		/// </summary>
		/// <param name="PinId">Pin id</param>
		/// <returns>PinInfo</returns>
        public PinInfo getPinInfoByPinId(String PinId)
		{
			// Returns the first match, so a duplicate ID resolves to the pin added first; null
			// when there is none.
			foreach (PinInfo tempPin in Pins)
			{
				if (tempPin.ID == PinId)
					return tempPin;
			}

			return null;
		}

		/// <summary>
		/// get a pin by its name
		/// </summary>
		/// <param name="PinName">Pin name</param>
		/// <returns>PinInfo</returns>
        public PinInfo getPinInfoByPinName(String PinName)
		{
			foreach (PinInfo tempPin in Pins)
			{
				if (tempPin.Name == PinName)
					return tempPin;
			}

			return null;
		}

		/// <summary>
		/// get a CR-Key by its ID
		/// </summary>
		/// <param name="KeyId">CR-Key id</param>
		/// <returns>CRKeyInfo</returns>
        public CRKeyInfo getCRKeyInfoByKeyId(String KeyId)
		{
			// Returns the first key with this ID, or null when there is none.
			foreach (CRKeyInfo tempKey in this.GlobalCRKeys)
			{
				if (tempKey.ID == KeyId)
					return tempKey;
			}

			return null;
		}

		/// <summary>
		/// get a CRKey by its SpecialName
		/// </summary>
		/// <param name="KeyName">CRKey name</param>
		/// <returns>CRKeyInfo</returns>
        public CRKeyInfo getCRKeyInfoByKeyName(String KeyName)
		{
            foreach (CRKeyInfo tempKey in this.GlobalCRKeys)
			{
				if (tempKey.Name == KeyName)
					return tempKey;
			}

			return null;
		}
	}
}
