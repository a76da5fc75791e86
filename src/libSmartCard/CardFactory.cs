using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Reflection;

using libPCSC;
using libSmartCard.UI;

using libPCSC.pcscWrapper;
using libSmartCard.SmartCards;

namespace libSmartCard
{
	#region Remoteconfiguration
	/// <summary>
	/// Informations for building up a remote connection
	/// </summary>
	[Serializable()]
	[ComVisible(true)]
	public struct RemoteConfiguration
	{
		/// <summary>
		/// Gets the uri.
		/// </summary>
		/// <value>The uri.</value>
		public string URI 
		{
			get
			{
				return urlPrefix + URL + ":" + iPort + "/" +  ServiceName; 
			}
		}
        /// <summary>
        /// Returns an instance configured to work with a local debugging server.
        /// </summary>
        public static RemoteConfiguration DebugConfig
        {
            get
            {
                return new RemoteConfiguration()
                    {
                        urlPrefix = "tcp://",
                        URL = "localhost",
                        iPort = 8080,
                        ServiceName = "pcscRemote",
                        Password = "123456"
                    };
            }
        }
        /// <summary>
        /// Returns an instance configured to work with the official remote terminal web server.
        /// </summary>
        public static RemoteConfiguration RTConfig
        {
            get
            {
                // ServiceName here begins with '/', so URI yields a double slash after the port.
                return new RemoteConfiguration()
                    {
                        urlPrefix = "https://",
                        URL = "remoteterminal.example",
                        iPort = 443,
                        ServiceName = "/access/consumer.pl",
                        Password = ""
                    };
            }
        }
		/// <summary>
		/// Port for connection
		/// </summary>
		public int iPort;
		/// <summary>
		/// Prefix for the url
		/// </summary>
		public string urlPrefix;
		/// <summary>
		/// Host
		/// </summary>
		public string URL;
		/// <summary>
		/// Username
		/// </summary>
		public string User;
		/// <summary>
		/// Password
		/// </summary>
		public string Password;
		/// <summary>
		/// Name of Service
		/// </summary>
		public string ServiceName;
		/// <summary>
		/// true if password is to be checked on server
		/// </summary>
		public bool CheckPassword;
	}
    #endregion

	#region CardFactory Klasse
	/// <summary>
	/// Klasse CardFactory - Übernimmt das Erzeugen aller SmartCard_xxx-Objekte (und gibt sie an den Aufrufer zurück.
	/// 
	/// Beispiel: <code>KartenFabrik.Connect("HP USB Smart Card Keyboard...")</code>
	/// 
	/// gibt eine TCOS3-Karten-Instanz zurück oder null sind Fehler aufgetreten
	/// </summary>
	[ComVisible(true)]
	public class CardFactory
	{
        /// <summary>
        /// Raised if the status of a reader changes.
        /// </summary>
        public event EventHandler<ReaderChangedArgs> ReaderChanged;

		/// <summary>
		/// Konstruktor / Erzeuger dieser Klasse
		/// </summary>
		public CardFactory()
		{
			// The PC/SC context is established once here and used by all later reader queries; a
			// failure is rethrown as a SmartCardException carrying only the message.
			try
			{
				this.pcscWrapper = new pcscWrapperLocal();
				this.iContext = this.pcscWrapper.EstablishContext(UIntPtr.Zero);
			}
			catch (Exception ex)
			{
				throw SmartCardException.Constructor("CardFactory", ex.Message);
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="watchReaders">true to watch the readers for changes</param>
		public CardFactory(bool watchReaders)
            : this()
		{
			try
			{
				if (watchReaders)
				{
					// The watcher thread uses its own context, separate from iContext, so blocking
					// in watchReaders does not hold the main context.
					this.ReaderWatch = new Thread(new ThreadStart(this.watchChanges));
					this.ReaderWatch.Start();
				}
			}
			catch (Exception ex)
			{
				throw SmartCardException.Constructor("CardFactory", ex.Message);
			}
		}

		public CardFactory(microSdConfiguration c)
		{
			try
			{
				// Prüfen ob es eine uSD-Karte V3 ist
				bool CardVersion1 = false;
				// A V3 microSD card is probed first; only if none is present is the V1 wrapper
				// tried. If neither is found, the V3 configuration is used anyway.
				pcscWrapperuSDv3 wrapper = new pcscWrapperuSDv3();
				wrapper.Init(c);
				if (wrapper.bCardV3Present)
				{
					// The probing V3 wrapper is released before a fresh wrapper is built below, so
					// only one V3 wrapper stays initialized.
					wrapper.DeInit();
				}
				else
				{
					pcscWrapperuSD wrapper_v1_temp = new pcscWrapperuSD();
					wrapper_v1_temp.Init(c);
					if (wrapper_v1_temp.bCardV1Present) CardVersion1 = true;
				}
				if (CardVersion1)
				{
					// The passed configuration is replaced by a fresh one for the detected
					// version, so settings in the argument do not reach the final wrapper.
					c = new microSdConfiguration("V1");
					this.pcscWrapper = new pcscWrapperuSD(c);
					((pcscWrapperuSD)this.pcscWrapper).Init(c);
				}
				else
				{
					c = new microSdConfiguration("V3");
					this.pcscWrapper = new pcscWrapperuSDv3(c);
					((pcscWrapperuSDv3)this.pcscWrapper).Init(c);
				}
				this.iContext = this.pcscWrapper.EstablishContext(UIntPtr.Zero);
				// The microSD constructor always starts the reader watcher, unlike the
				// parameterless one.
				this.ReaderWatch = new Thread(new ThreadStart(this.watchChanges));
				this.ReaderWatch.Start();
			}
			catch (Exception ex)
			{
				throw SmartCardException.Constructor("CardFactory", ex.Message);
			}
		}
		#region Member-Variablen

		/// <summary>
		/// Schnittstelle zu den PCSC-Funktionen (unter FB2-Windows-DLL Kapselung, unter Linux direkter Zugriff)
		/// </summary>
		private UIntPtr iContext;

		private UIntPtr iThreadContext;

		private bool stopThread = false;

		/// <summary>
		/// Guards stopThread and iThreadContext between StopThread and the watcher loop.
		/// </summary>
		private object watchLock = new object();

		private Thread ReaderWatch;

		private IpcscWrapper pcscWrapper;

		#endregion

		#region zu exportierende Properties

		/// <summary>
		/// The PCSC-Wrapper
		/// </summary>
		public IpcscWrapper Wrapper
		{
			get { return pcscWrapper; }
		}

		public static string getURI(string IPAdress, string Port, string Service)
		{
			return "tcp://" + IPAdress + ":" + Port + "/" + Service;
		}

		/// <summary>
		/// true if the PC/SC - Context is valid
		/// </summary>
		public bool validContext
		{
			get { return this.iContext != Globals.SCARD_INVALID_HANDLE; }
		}

		/// <summary>
		/// listet alle PC/SC-Geräte auf (zB SCM_Multifunktions_Scinterface_with_fingerprint_OS_v1+3+1 xx)
		/// </summary>
		/// <returns>List of reader names</returns>
		public List<ReaderListItem> ListReaders()
		{
			// Throws before any query when the context could not be established.
			if (!this.validContext && this.iContext == Globals.SCARD_INVALID_HANDLE) { throw SmartCardException.InvalidContext("Connect()"); }
			List<ReaderListItem> l = new List<ReaderListItem>();
			string[] reader;
			try
			{
				reader = this.pcscWrapper.ListReaders(iContext);
			}
			catch (pcscException pe)
			{
				throw new SmartCardException("Fehler bei ListReaders!",pe.Message);
			}
			// A null reader list yields an empty list instead of an exception.
			if (reader == null)
			{
				return l;
			}
			foreach (string s in reader)
			{
				// Varialben deklarieren und instanzieren
				ReaderListItem item = new ReaderListItem();
				item.ReaderName = s;
				item.IsEmpty = true;
				try
				{
					// Any failure while inspecting one reader is swallowed so the remaining
					// readers are still listed; such a reader keeps whatever flags were set before
					// the failure.
					if (this.pcscWrapper.ReaderValidCard(this.iContext, s))
					{
						item.IsEmpty = false;
						// Versuch ob der Reader eine TCOS-Karte hat
						byte[] ATR = this.getATRBytes(s);
						item.ATR = ATR;
						item.ATRasString = HelperClass.HexValuesToHexString(ATR, ATR.Length);
						// An ATR that cannot be formatted is skipped entirely, so that reader is
						// left out of the returned list.
						if (item.ATRasString == "Unknown Number")
							continue;
						if (SmartCard_TCOS3.isValidCard(ATR) || SmartCard_TCOS2.isValidCard(ATR) || SmartCard_TCOS4.isValidCard(ATR) || SmartCard_HBA_Base.isValidCard(ATR))
							item.IsTCOS = true;
						if (SmartCard_HBA_Base.isValidCard(ATR))
							item.IsHBA = true;
					}
				}
				catch (Exception)
				{ }

				// A reader is offered for use only when it holds a card recognised as one of the
				// TCOS or HBA types.
				item.IsAvailable = !item.IsEmpty && item.IsTCOS;
				l.Add(item);
			}
			return l;
		}
		/// <summary>
		/// Button-Event für "Beenden"
		/// </summary>
		public void CleanUp()
		{
			// The watcher is stopped first so it no longer raises ReaderChanged during the rest of
			// the cleanup.
			this.StopThread();
			this.RemoteDisconnect();
			this.pcscWrapper.ReleaseContext(this.iContext);
		}

		public void RemoteDisconnect()
		{
		}

		/// <summary>
		/// To stop this thread without cleaning up other stuff.
		/// </summary>
		public void StopThread()
		{
			try
			{
				// Releasing the watcher's context is meant to unblock a pending watchReaders call
				// so the loop can see stopThread.
				lock (this.watchLock)
				{
					this.stopThread = true;
					this.pcscWrapper.ReleaseContext(this.iThreadContext);
				}
				if (this.ReaderWatch != null && this.ReaderWatch.ThreadState == ThreadState.Running)
					this.ReaderWatch.Abort();
			}
			catch (Exception)
			{ }
		}

		public void watchChanges()
		{
			try
			{
				// A new context is created and released on every pass; the loop ends when
				// stopThread is set, a context cannot be established, or watchReaders returns
				// null.
				while (!this.stopThread)
				{
					lock (this.watchLock)
					{
						if (this.stopThread)
							return;
						this.iThreadContext = this.pcscWrapper.EstablishContext(UIntPtr.Zero);
					}
					if (this.iThreadContext == Globals.SCARD_INVALID_HANDLE)
					{
						return;
					}
					readerChange[] readers;
					try
					{
						readers = this.pcscWrapper.watchReaders(iThreadContext);
					}
					finally
					{
						this.pcscWrapper.ReleaseContext(this.iThreadContext);
					}
					if (readers == null)
					{
						return;
					}
					// Events are raised on the watcher thread, so UI handlers must marshal to
					// their own thread. Entries without any insert, remove or add flag are not
					// reported. A handler's exception does not end the watching.
					EventHandler<ReaderChangedArgs> handler = ReaderChanged;
					if (handler != null)
					{
						foreach (readerChange reader in readers)
						{
							if (reader.CardInserted || reader.CardRemoved || reader.ReaderRemoved || reader.ReaderAdded)
							{
								ReaderChangedArgs args = new ReaderChangedArgs(reader.Reader, "Status changed !", reader.CardInserted, reader.CardRemoved, reader.ReaderRemoved, reader.ReaderAdded, reader.ATR);
								try
								{
									handler(this, args);
								}
								catch (Exception)
								{ }
							}
						}
					}
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// test if Reader is empty
		/// </summary>
		/// <param name="sReader">
		/// Reader identification
		/// </param>
		/// <returns>
		/// true if Reader is empty
		/// </returns>
		public bool ReaderEmpty(string sReader)
		{
			if (!this.validContext && this.iContext == Globals.SCARD_INVALID_HANDLE) { throw SmartCardException.InvalidContext("Connect()"); }
			try
			{
				return this.pcscWrapper.ReaderEmpty(this.iContext, sReader);
			}
			catch (Exception)
			{
				throw new SmartCardException("Fehler bei ReaderEmpty", "", false);
			}
		}
		/// <summary>
		/// Prüfen, ob das übergebene Reader-Device existiert
		/// </summary>
		/// <param name="sReader">zu prüfendes Device</param>
		/// <returns>true wenn vorhanden, ansonsten false</returns>
		public bool ReaderExists(string sReader)
		{
			if (!this.validContext && this.iContext == Globals.SCARD_INVALID_HANDLE) { throw SmartCardException.InvalidContext("Connect()"); }
			try
			{
				return this.pcscWrapper.ReaderExists(this.iContext, sReader);
			}
			catch (Exception)
			{
				throw new SmartCardException("Fehler bei ReaderExists", "", false);
			}
		}

		/// <summary>
		/// Prüfen, ob der übergebene Reader eine aktive Karte im Slot hat
		/// </summary>
		/// <param name="sReader">zu prüfendes Device</param>
		/// <returns>true wenn aktive Karte vorhanden, ansonsten false</returns>
		public bool ReaderValidCard(string sReader)
		{
			if (!this.validContext && this.iContext == Globals.SCARD_INVALID_HANDLE) { throw SmartCardException.InvalidContext("Connect()"); }
			try
			{
				bool bAntwort = this.pcscWrapper.ReaderValidCard(this.iContext, sReader);
                // The reader state is queried but the result does not affect the returned value.
                pcscWrapper.getReaderState(this.iContext, sReader);
				return bAntwort;
			}
			catch (Exception)
			{
				throw new SmartCardException("Fehler bei ReaderEmpty", "", false);
			}
		}

		/// <summary>
		/// Gibt das ATR des Readers als String aus
		/// </summary>
		/// <param name="Reader">Name des Readers</param>
		/// <returns>ATR als Hex-String</returns>
		public string getATRBytesAsString(string Reader)
		{
			return HelperClass.HexValuesToHexString(SmartCard.getATRBytes(Reader, this.pcscWrapper, this.iContext));
		}

		/// <summary>
		/// Gibt das ATR des Readers
		/// </summary>
		/// <param name="Reader">Name des Readers</param>
		/// <returns>ATR als Byte-Array</returns>
		public byte[] getATRBytes(string Reader)
		{
			return SmartCard.getATRBytes(Reader, this.pcscWrapper, this.iContext);
		}

		#endregion

		#region Connect
		/// <summary>
		/// Verbindung zu einem Reader, der die Karte, ein SmartCard_TCOS3 - Objekt,  zurückgibt.
		/// </summary>
		/// <param name="sReader">
		/// Name des Readers. Neu: "pcsc;guid"
		/// </param>
		/// <returns>
		/// Instanz des SmartCard_TCOS3-Objekt
		/// </returns>
		public SmartCard Connect(string sReader)
		{
			try
			{
				// Versuch eine TCOS Karte aus dem Reader zu lesen
                if (pcscWrapper.IsRemotingClass == true)
				{
					// A remoting wrapper cannot be inspected locally by ATR, so a TCOS3 card is
					// assumed.
					return new SmartCard_TCOS3(this.iContext, sReader, pcscWrapper.GetType());
				}
                else
                {
                    byte[] bATR = SmartCard.getATRBytes(sReader, pcscWrapper, this.iContext);
                    if (bATR == null)
                        return null;
                    // This three-byte ATR is treated as TCOS4 directly, before any type scan.
                    if (bATR.Length == 3 && bATR[0] == 0x3B && bATR[1] == 0x10 && bATR[2] == 0x96)
                    {
                        return new SmartCard_TCOS4(this.iContext, sReader, pcscWrapper.GetType());
                    }

                    // load all available SmartCard implementations
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // Every type in this assembly that derives directly from one of the listed
                    // card classes is asked through its static isValidCard(byte[]) whether it
                    // accepts the ATR. The first match in GetTypes order wins, so overlapping ATR
                    // checks depend on that order.
                    Type[] list = assembly.GetTypes();
                    SmartCard sc = null;
                    foreach (Type t in list)
                    {
                        if (t.BaseType != null)
                        {
                            // Base types are compared by simple name only, not by full type
                            // identity.
                            if ((t.BaseType.Name == typeof(SmartCard).Name) ||
                                (t.BaseType.Name == typeof(SmartCard_TCOS2).Name) ||
                                (t.BaseType.Name == typeof(SmartCard_TCOS3).Name) ||
                                (t.BaseType.Name == typeof(SmartCard_TCOS4).Name) ||
                                (t.BaseType.Name == typeof(SmartCard_ISO7816).Name) ||
                                (t.BaseType.Name == typeof(SmartCard_HBA_Base).Name))
                            {
                                // Each matching subclass must declare a public static
                                // isValidCard(byte[]) returning bool, or the call throws and
                                // Connect returns null.
                                Boolean isValid = (Boolean)t.InvokeMember("isValidCard",
                                                                BindingFlags.Public | BindingFlags.Static |
                                                                BindingFlags.InvokeMethod |
                                                                BindingFlags.Default, null, null, new Object[] { bATR });
                                if (isValid)
                                {
                                    // found this type to be valid for the ATR
                                    // build a new instance by calling the special constructor
                                    if (t.Name == typeof(SmartCard_TCOS2).Name)
                                        sc = new SmartCard_TCOS2(this.iContext, sReader, this.pcscWrapper.GetType());
                                    else if (t.Name == typeof(SmartCard_TCOS3).Name)
                                        sc = new SmartCard_TCOS3(this.iContext, sReader, this.pcscWrapper.GetType());
									else if (t.Name == typeof(SmartCard_TCOS4).Name)
										sc = new SmartCard_TCOS4(this.iContext, sReader, this.pcscWrapper.GetType());
                                    else if (t.Name == typeof(SmartCard_HBA_Base).Name)
                                        sc = new SmartCard_HBA_Base(this.iContext, sReader, this.pcscWrapper.GetType());
                                    else
                                        // generic constructor
                                        sc = (SmartCard)Activator.CreateInstance(t, new Object[] { this.iContext, sReader });
                                    // Types without a dedicated constructor call need a
                                    // constructor taking (UIntPtr, string).
                                    return sc;
                                }
                            }
                        }
                    } // foreach smartcard type

                    // no supported type found by ATR alone - try version info
                    byte[] cardinfo = SmartCard.getVersionCardInfo(sReader, this.pcscWrapper.GetType());
                    if (cardinfo != null)
                    {
                        if (SmartCard_TCOS3.isValidCardInfo(cardinfo))
                        {
                            SmartCard s = new SmartCard_TCOS3(this.iContext, sReader, this.pcscWrapper.GetType());
                            s.setCardVersionInfo(cardinfo);
                            return s;
                        }
                        else if (SmartCard_TCOS4.isValidCardInfo(cardinfo))
                        {
                            SmartCard s = new SmartCard_TCOS4(this.iContext, sReader, this.pcscWrapper.GetType());
                            s.setCardVersionInfo(cardinfo);
                            return s;
                        }
                    }

                    // haben wahrscheinlich eine "normale" Smartcard im Reader: Generische Object zur Verfügung stellen
                    return new SmartCard_ISO7816(this.iContext, sReader, this.pcscWrapper.GetType());
                }
                
			}
			catch (Exception) {
				// Any failure during detection or construction is reported as null, not as an
				// exception.
				return null;
			}
        }
        /// <summary>
        /// Liefert immer einen Generic ISO-7816 Com-Port zurück.
        /// </summary>
        /// <param name="sReader">Name des Readers</param>
        /// <returns>Generisches ISO-7816-Objekt oder null</returns>
        public SmartCard easyConnect(string sReader)
        {
            try
            {
                // Versuch eine TCOS Karte aus dem Reader zu lesen
                byte[] bATR = SmartCard.getATRBytes(sReader, pcscWrapper, this.iContext);
                if (bATR == null)
                    return null;
                return new SmartCard_ISO7816(this.iContext, sReader, this.pcscWrapper.GetType());
            }
            catch (Exception)
            {
                return null;
            }
        }

		#endregion
		#region international Smartcard reader

		public bool isContactless(string Reader)
		{
			// Returns true only for 13-byte ATRs of the form 3B 88 80 01 with 4C 47 at offset 5 or
			// 6, or with FF FF at offsets 5 and 6. A null ATR gives false.
			byte[] bATR = SmartCard.getATRBytes(Reader, this.pcscWrapper, this.iContext);
			if (bATR != null && bATR.Length == 13)
			{
				if ((((bATR[0] != 0x3b) || (bATR[1] != 0x88)) || ((bATR[2] != 0x80) || (bATR[3] != 0x01)) || ((bATR[5] != 0x4c) || (bATR[6] != 0x47))) && 
                    (((bATR[0] != 0x3b) || (bATR[1] != 0x88)) || ((bATR[2] != 0x80) || (bATR[3] != 0x01)) || ((bATR[6] != 0x4c) || (bATR[7] != 0x47))))
				{
					return (((bATR[0] == 0x3b) && (bATR[1] == 0x88)) && (((bATR[2] == 0x80) && (bATR[3] == 0x01)) && ((bATR[5] == 0xff) && (bATR[6] == 0xff))));
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// With Manufacturer true, returns the manufacturer byte, otherwise the chip byte. The
		/// 13-byte 4C 47 pattern reports fixed values 5 and 0xFF.
		/// </summary>
		private static byte getChipType(byte[] bATR, bool Manufacturer)
		{
			if ((bATR == null) || (bATR.Length < 2))
			{
				return 0;
			}
			if (bATR.Length == 13)
			{
				if ((((bATR[0] == 0x3b) && (bATR[1] == 0x88)) && ((bATR[2] == 0x80) && (bATR[3] == 0x01)) && ((bATR[5] == 0x4c) && (bATR[6] == 0x47))) || (((bATR[0] == 0x3b) && 
				(bATR[1] == 0x88)) && ((bATR[2] == 0x80) && (bATR[3] == 0x01)) && ((bATR[6] == 0x4c) && (bATR[7] == 0x47))))
				{
					if (Manufacturer)
					{
						return 5;
					}
					else
					{
						return 0xff;
					}
				}
			}

			// The low nibble of T0 gives the number of historical bytes, which are assumed to end
			// one byte before the last ATR byte. For example, with a 20-byte ATR and T0 = 0x?A,
			// there are 10 historical bytes starting at offset 9, so the manufacturer byte is at
			// 11 and the chip byte at 12.
			int iHistorical = bATR[1] & 15;
			if (4 + iHistorical + 1 > bATR.Length)
			{
				return 0;
			}
            int iOffset = bATR.Length - iHistorical - 1;

            // Fewer than six historical bytes carry no chip information, so 0 is returned.
            if (iHistorical >= 6)
            {
                if (Manufacturer)
                {
                    return bATR[iOffset + 2];
                }
                else
                {
                    return bATR[iOffset + 3];
                }
            }
            else
            {
                return 0;
            }
		}

		public static string getChipType(byte[] bATR)
		{
			byte Manufacturer = getChipType(bATR, true);
			byte Chiptype = getChipType(bATR, false);
			return getChipType(Manufacturer, Chiptype);
		}
		/// <summary>
		/// Unknown manufacturers give an empty string. A known manufacturer with an unknown chip
		/// gives only the manufacturer name followed by a space.
		/// </summary>
		public static string getChipType(byte Manufacturer, byte Chiptype)
		{
			string end = "";
			if (Manufacturer == 4)
			{
				end += "NXP ";
				if (Chiptype == 0xf)
				{
					end += "P5CD036";
				}
				if (Chiptype == 0x11)
				{
					end += "P5CT072";
				}
				if (Chiptype == 0x15)
				{
					end += "P5CD072";
				}
				// These two values are written in decimal, unlike the hex values around them.
				if (Chiptype == 40)
				{
					end += "P5CD080";
				}
				if (Chiptype == 92)
				{
					end += "P8RF5016";
				}
			}
			if (Manufacturer == 5)
			{
				end += "Infineon ";
				if (Chiptype == 20)
				{
					end += "SLE 66CX160S";
				}
				if (Chiptype == 0x60)
				{
					end += "SLE 66CX320P";
				}
				if (Chiptype == 0x6d)
				{
					end += "SLE 66CX642P";
				}
				if (Chiptype == 0x7b)
				{
					end += "SLE 66CX322P";
				}
				if (Chiptype == 0x89)
				{
					end += "SLE 66CLX641P";
				}
				if (Chiptype == 0x8a)
				{
					end += "SLE 66CLX640P";
				}
				if (Chiptype == 0x91)
				{
					end += "SLE 66CX680PE";
				}
				// Chip values 0xFF and 160 map to the same name. 0xFF is also what the 13-byte
				// pattern in the byte overload reports.
				if (Chiptype == 0xff)
				{
					end += "SLE 78CLX1440P";
				}
				if (Chiptype == 160)
				{
					end += "SLE 78CLX1440P";
				}
			}
			return end;
		}
		#endregion
	}
	#endregion
}
