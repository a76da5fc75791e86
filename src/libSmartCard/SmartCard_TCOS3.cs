/*
 * Drives a TCOS 3 card on top of SmartCard_ISO7816. Each command builds an APDU, sends it through
 * pcscWrapper using iCard and dwProtocol, and wraps the RAPDU in a CardResponse. Only status 9000
 * counts as success, except in searchRecord; other status words come back as a failed response
 * rather than an exception, and only a missing connection throws. Version and chip queries fall
 * back to card-info bytes that are fetched once and cached in myCardVersionInfo. The card type is
 * derived from the names of the applications listed in a directory file and cached in myCardType.
 * emptyFile and getCardNumber hold a card transaction for their whole multi-command sequence.
 */
using System;
using System.Collections.Generic;
using libPCSC;
using libSmartCard.Types;

namespace libSmartCard
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SmartCard_TCOS3: SmartCard_ISO7816
	{
		#region Class Member

		/// <summary>
		/// Passes the context, reader name and wrapper type to the base class unchanged.
		/// </summary>
		public SmartCard_TCOS3(UIntPtr Context, string Reader,System.Type wrapperType)
			: base(Context, Reader,wrapperType)
		{
		}
		#endregion
		#region Class Based Helpers
		/// <summary>
		/// Accepts any ATR whose major version, as read by SmartCard.getMajorVersion, is 3.
		/// </summary>
		public static bool isValidCard(byte[] bATR)
		{
			 return ((SmartCard.getMajorVersion(bATR) == 3)) ? true: false;
		}
		/// <summary>
		/// Matches bytes 8 to 10 against four fixed triples. For example, 3,3,2 gives true and
		/// 3,4,0 gives false. An array shorter than 11 bytes throws IndexOutOfRangeException.
		/// </summary>
		public static bool isValidCardInfo(byte[] bCardInfo)
		{
			 return ( (bCardInfo[8] == 3) && (bCardInfo[9] == 3) && (bCardInfo[10] == 1) ||
			 		  (bCardInfo[8] == 3) && (bCardInfo[9] == 3) && (bCardInfo[10] == 2) ||
			 		  (bCardInfo[8] == 0xa) && (bCardInfo[9] == 1) && (bCardInfo[10] == 0xb4) ||
				      (bCardInfo[8] == 0xf) && (bCardInfo[9] == 1) && (bCardInfo[10] == 0xb6)
				      ) ? true: false;

		}
		/// <summary>
		/// Returns byte 9 of the cached card info, the same byte isValidCardInfo checks, or -1 when
		/// the info is missing or shorter than 11 bytes.
		/// </summary>
		public	int     getMajorVersionCardInfo()
		{
			if (myCardVersionInfo == null)
				return -1;
			if (myCardVersionInfo.Length < 11)
				return -1;
			return myCardVersionInfo[9];
		}
		/// <summary>
		/// Returns byte 10 of the cached card info, or -1 under the same conditions as the major
		/// version.
		/// </summary>
		public	int		getMinorVersionCardInfo()
		{
			if (myCardVersionInfo == null)
				return -1;
			if (myCardVersionInfo.Length < 11)
				return -1;
			return myCardVersionInfo[10];
		}
		/// <summary>
		/// The base result wins if it is 1 or more. Otherwise the card info is fetched once, by
		/// reader name and wrapper type, and reused on later calls. For example, base 0 with byte 9
		/// equal to 3 gives 3. A failed fetch leaves the cache null and the result -1.
		/// </summary>
		public override int getMajorVersion()
		{
			int iVersion = base.getMajorVersion();
			if (iVersion < 1)
			{
				if (myCardVersionInfo == null)
					myCardVersionInfo = SmartCard.getVersionCardInfo(sReader, pcscWrapper.GetType());
				iVersion = getMajorVersionCardInfo();
			}
			return iVersion;
		}
		/// <summary>
		/// Same fallback as getMajorVersion, using byte 10. isECC depends on both methods, so
		/// reading it can trigger the card-info fetch.
		/// </summary>
		public override int getMinorVersion()
		{
			int iVersion = base.getMinorVersion();
			if (iVersion < 1)
			{
				if (myCardVersionInfo == null)
					myCardVersionInfo = SmartCard.getVersionCardInfo(sReader, pcscWrapper.GetType());
				iVersion = getMinorVersionCardInfo();
			}
			return iVersion;
		}
		/// <summary>
		/// Tries the ATR first. Only when that yields "" does it ask CardFactory using card-info
		/// bytes 0 and 1. If no card info can be fetched, the result stays "".
		/// </summary>
		public override string getChipType()
		{
			string sChipType = CardFactory.getChipType(this.getATR());
			if (sChipType == "")
			{
				if (myCardVersionInfo == null)
					myCardVersionInfo = SmartCard.getVersionCardInfo(sReader, pcscWrapper.GetType());
				if (myCardVersionInfo != null)
					sChipType = CardFactory.getChipType(myCardVersionInfo[0], myCardVersionInfo[1]);
			}
			return sChipType;
		}
		/// <summary>
		/// This method and the three create methods below all produce FCP_TCOS3, so base-class file
		/// operations parse and build FCPs in the TCOS 3 form.
		/// </summary>
		public override Types.FCP getFCPFromData(Byte[] bData)
		{
			return new Types.FCP_TCOS3(bData);
		}

		public override Types.FCP createBinaryFCP(Int16 FileSize, 
								 ushort FileID, 
								 byte ShortEF, 
								 Types.LifeCycleStatus LifeCycle, 
								 Types.InternalFileType FileType, 
								 bool KeyData, 
								 bool PasswordData, 
								 Types.ACL AcccessRules)
		{
			return new Types.FCP_TCOS3(FileSize, FileID, ShortEF, LifeCycle, FileType, KeyData, PasswordData, AcccessRules);
		}

		public override Types.FCP createRecordFCP(Int16 FileSize, 
								 ushort FileID, 
								 Int16 RecordLength,  
								 byte RecordCount,  
								 byte ShortEF, 
								 Types.FileDescriptor Descriptor, 
								 Types.LifeCycleStatus LifeCycle, 
								 Types.InternalFileType FileType, 
								 bool KeyData, 
								 bool PasswordData, 
								 Types.ACL AcccessRules)
		{
			return new Types.FCP_TCOS3(FileSize, FileID, RecordLength, RecordCount, ShortEF, Descriptor, LifeCycle, FileType, KeyData, PasswordData, AcccessRules);
		}

		public override Types.FCP createDirectoryFCP(Byte[] DirectoryName, ushort FileID, Types.LifeCycleStatus LifeCycle, Types.ACL AcccessRules)
		{
			return new Types.FCP_TCOS3(DirectoryName, FileID, LifeCycle, AcccessRules);
		}


		#endregion

		#region Card Properties

		public override bool TCOS
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// True only when the version is exactly 3.4, for example major 3 and minor 4. Major 3 with
		/// minor 3 gives false.
		/// </summary>
		public override bool isECC
		{
			get
			{
				return (this.getMajorVersion() == 3) && (this.getMinorVersion() == 4) ? true : false;
			}
			
		}

		#endregion

		#region File Handling

		/// <summary>
		/// Sends the reactivate instruction with P1 and P2 set to 0 and no data field, so no file
		/// identifier is passed. Any status other than 9000 comes back as a failed CardResponse
		/// carrying the raw status word.
		/// </summary>
		public override CardResponse activateFile()
		{
			if (!this.Connected)
				throw SmartCardException.NotConnected("activateFile()");
			
			APDU myAPDU = new APDU((byte)eAPDU_CLA.StandardCommand,(byte)eAPDU_INS.TCOS_ReactivateMF,0,0,null, false);			
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (myRAPDU.is9000)			
				return new CardResponse((byte)eAPDU_INS.TCOS_ReactivateMF, myRAPDU.StatusWord, myRAPDU.Response,"activateFile");
			else
				return new CardResponse((byte)eAPDU_INS.TCOS_ReactivateMF,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","activateFile");	
		}	
		
		/// <summary>
		/// Mirrors activateFile with the deactivate instruction and the same success rule.
		/// </summary>
		public override CardResponse deActivateFile()
		{
			if (!this.Connected)
				throw SmartCardException.NotConnected("deActivateFile()");
			
			APDU myAPDU = new APDU((byte)eAPDU_CLA.StandardCommand,(byte)eAPDU_INS.TCOS_DeactivateMF,0,0,null, false);			
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (myRAPDU.is9000)			
				return new CardResponse((byte)eAPDU_INS.TCOS_DeactivateMF, myRAPDU.StatusWord, myRAPDU.Response,"deActivateFile");
			else
				return new CardResponse((byte)eAPDU_INS.TCOS_DeactivateMF,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","deActivateFile");	
		}		
		/// <summary>
		/// Resizes a binary file in five steps: select it by ID to get its FCP, confirm it is
		/// binary, delete it, recreate it, then write the data. Selection must succeed before the
		/// delete, because deleteFile() sends no file ID. A null bData returns a failure labelled
		/// "writeBinaryFile" before anything is sent.
		/// </summary>
		public override CardResponse writeBinaryFileResize(Byte[] bData, Byte[] bFileID)
		{
			if (bData == null)
				return	new CardResponse((byte) eAPDU_INS.StandardCommand_UPDATE_BINARY, 0, null, "Invalid Input !", "writeBinaryFile");
			
			CardResponse ret = new CardResponse((byte) eAPDU_INS.StandardCommand_UPDATE_BINARY, 0, null, "Unknown Error !", "writeBinaryFileResize");
			
			CardResponse SelectF = SelectFilebyID(bFileID, libPCSC.eFileInfo.FileInfo_FCP);
			if (!SelectF.Success)
				return ret;
			
			Byte[] bFCPData = SelectF.Response;
			if (bFCPData == null)
				return ret;
			FCP myFCP = this.getFCPFromData(bFCPData);
			if (myFCP == null)
				return ret;
			if (!myFCP.isBinaryFile)
				return ret;
			deleteFile();
			// Keeps the file ID, short EF, life cycle, type and key/password flags, but sets the
			// size to bData.Length and the ACL to Certificate_TCOS3. For example, 300 bytes of
			// data give size 300. The size is cast to short, so lengths above 32767 wrap to
			// negative.
			Types.FCP newFileFCP = new Types.FCP_TCOS3((short) bData.Length, myFCP.FileIDAsShort, myFCP.ShortEF, myFCP.LifeCycle, myFCP.FileType, myFCP.isKeyFile, myFCP.isPasswordFile, Types.ACL.Certificate_TCOS3);
			CardResponse createF = createFile(newFileFCP);
			if (!createF.Success)
				return new CardResponse(createF.Instruction, createF.SW, createF.Response, "Error while creating File!","writeBinaryFileResize");
			return this.writeBinaryFile(bData);
		}
		/// <summary>
		/// Overwrites a whole binary file with fillByte, one byte per FileSize from its FCP. For
		/// example, FileSize 4 writes four fill bytes. A failed select, a missing or unparsable
		/// FCP, or a non-binary file returns the preset failure response. EndTransaction in the
		/// finally block runs on every return and on exceptions.
		/// </summary>
		public override CardResponse emptyFile(Byte[] bFileID)
		{
			BeginTransaction();
			try
			{
				CardResponse ret = new CardResponse((byte)eAPDU_INS.StandardCommand_WRITE_RECORD, 0, null, "Unknown Error !", "writeBinaryFileResize");
				
				CardResponse SelectF = SelectFilebyID(bFileID, libPCSC.eFileInfo.FileInfo_FCP);
				if (!SelectF.Success)
					return ret;
				
				Byte[] bFCPData = SelectF.Response;
				if (bFCPData == null)
					return ret;
				FCP myFCP = this.getFCPFromData(bFCPData);
				if (myFCP == null)
					return ret;
				if (!myFCP.isBinaryFile)
					return ret;
				byte[] bPutData = new Byte[myFCP.FileSize];
				for (int i=0; i < bPutData.Length; i++)
				{
					bPutData[i] = this.fillByte;
				}
				ret = this.writeBinaryFile(bPutData);
				return ret;
			}
			finally
			{
				EndTransaction();
			}
		}
		/// <summary>
		/// Deletes by explicit ID: P1 is 2 and the file ID is the data field. The parameterless
		/// overload below sends P1 0 with no data.
		/// </summary>
		public override CardResponse	deleteFile(Byte[] bFileID)
		{
			if (!Connected)
				throw SmartCardException.NotConnected("deleteFile()");
			
			APDU myAPDU = new APDU((byte)eAPDU_CLA.StandardCommand,(byte) eAPDU_INS.StandardCommand_DELETE_FILE,2,0,bFileID, false);			
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (myRAPDU.is9000)			
				return new CardResponse((byte)eAPDU_INS.StandardCommand_DELETE_FILE, myRAPDU.StatusWord, myRAPDU.Response,"deleteFile");
			else
				return new CardResponse((byte)eAPDU_INS.StandardCommand_DELETE_FILE,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","deleteFile");	
		
		}
		public override CardResponse deleteFile()
		{
			if (!Connected)
				throw SmartCardException.NotConnected("deleteFile()");
			
			APDU myAPDU = new APDU((byte)libPCSC.eAPDU_CLA.StandardCommand,(byte) libPCSC.eAPDU_INS.StandardCommand_DELETE_FILE,0,0,null, false);			
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (myRAPDU.is9000)			
				return new CardResponse((byte)eAPDU_INS.StandardCommand_DELETE_FILE, myRAPDU.StatusWord, myRAPDU.Response,"deleteFile");
			else
				return new CardResponse((byte)eAPDU_INS.StandardCommand_DELETE_FILE,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","deleteFile");	
		}

		/// <summary>
		/// Builds the data field in a fixed order: FCP bytes, then FCI, then FMD. Null FCI or FMD
		/// parts are skipped, so createFile(fcp, null, null) sends only the FCP bytes.
		/// </summary>
		public override CardResponse createFile(FCP fileFCP, Byte[] bFCI, Byte[] bFMD)
		{
			if (!Connected)
				throw SmartCardException.NotConnected("createFile()");
			System.Collections.Generic.List<byte> cmdFile = new System.Collections.Generic.List<byte>();
			cmdFile.AddRange(fileFCP.DATA);
			if (bFCI != null)
				cmdFile.AddRange(bFCI);
			if (bFMD != null)
				cmdFile.AddRange(bFMD);
			APDU myAPDU = new APDU((byte)eAPDU_CLA.StandardCommand,(byte) eAPDU_INS.StandardCommand_CREATE_FILE,0,0, cmdFile.ToArray(), false);			
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (myRAPDU.is9000)			
				return new CardResponse((byte)eAPDU_INS.StandardCommand_CREATE_FILE, myRAPDU.StatusWord, myRAPDU.Response,"createFile");
			else
				return new CardResponse((byte)eAPDU_INS.StandardCommand_CREATE_FILE,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","createFile");
		}
		/// <summary>
		/// Besides 9000, status 6282 and 6A83 also count as success. These are the ISO 7816-4 codes
		/// for reaching the end early and for a record not found. Callers must read SW to tell a
		/// hit from a miss.
		/// </summary>
		public override CardResponse searchRecord(Byte[] bData)
		{
			if (!Connected)
				throw SmartCardException.NotConnected("searchRecord()");
			
			APDU myAPDU = new APDU((byte)eAPDU_CLA.StandardCommand,(byte) eAPDU_INS.StandardCommand_SEARCH_RECORD,0,0,bData, true);			
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if ((myRAPDU.is9000) ||(myRAPDU.StatusWord == 0x6282) || (myRAPDU.StatusWord == 0x6a83))		
				return new CardResponse((byte)eAPDU_INS.StandardCommand_SEARCH_RECORD, myRAPDU.StatusWord, myRAPDU.Response,"searchRecord");
			else
				return new CardResponse((byte)eAPDU_INS.StandardCommand_SEARCH_RECORD,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","searchRecord");	
		}

		#endregion

		#region Crypt Handling

		/// <summary>
		/// Sends two commands. The first is MSE SET with P1 0x81, P2 0xB8, and two one-byte TLVs
		/// (tag, 1, value) for the algorithm and key ID. A non-9000 status stops there with "MSE
		/// Set failed !".
		/// </summary>
		public override CardResponse DoDES3(bool Encryption, byte AlgoID, byte KeyID, byte[] bData)
		{
			if (!Connected)
				throw SmartCardException.NotConnected("DoDES3()");
		
			APDU myAPDU = new APDU((byte)eAPDU_CLA.StandardCommand,(byte) eAPDU_INS.StandardCommand_MSE, 0x81, 0xB8,new byte[6]{(byte) eAPDU_TLV.MSE_ALGO_ID, 1, AlgoID, (byte)eAPDU_TLV.MSE_KEY_ID, 1, KeyID},false);
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (!myRAPDU.is9000)
				return new CardResponse((byte)eAPDU_INS.StandardCommand_MSE,myRAPDU.StatusWord,myRAPDU.Response,"MSE Set failed !","DoDES3");	
			byte p1 = 0x80;
			byte p2 = 0x86;
			// Swaps P1 and P2 by direction: encryption sends 0x86/0x80 and decryption sends
			// 0x80/0x86.
			if (Encryption)
			{
				p1 = 0x86;
				p2 = 0x80;
			}

			myAPDU = new APDU((byte)eAPDU_CLA.StandardCommand,(byte) eAPDU_INS.StandardCommand_Encrypt_Decrypt,p1,p2, bData, true);			
			myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (myRAPDU.is9000)			
				return new CardResponse((byte)eAPDU_INS.StandardCommand_Encrypt_Decrypt, myRAPDU.StatusWord, myRAPDU.Response,"DoDES3");
			else
				return new CardResponse((byte)eAPDU_INS.StandardCommand_Encrypt_Decrypt,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","DoDES3");			
		}
		/// <summary>
		/// Wraps each curve parameter and the private key in its own TLV. These are combined in a
		/// fixed order (OID, prime modulus, first and second coefficient, base point, order,
		/// private key, cofactor) inside a KeyData TLV. A SecurityEnv TLV holding tag 0x84 with
		/// KeyID goes in front. The result is sent with the TCOS class byte and P1 and P2 set to 0.
		/// </summary>
		public override CardResponse ImportKeyData(byte KeyID, Byte[] OID, Byte[] PrimeModulus, Byte[] FirstCoefficient, Byte[] SecondCoefficient, Byte[] BasePointG, Byte[] OrderN, Byte[] PrivateKey, Byte[] CofactorH, string RNR)
		{
			if (!Connected)
				throw SmartCardException.NotConnected("ImportKeyData()");
			
			try
			{

				Byte[] bOID = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_OID, OID);
				Byte[] bPrimeModulus = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_PrimeModulus, PrimeModulus);
				Byte[] bFirstCoefficient = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_FirstCoefficient, FirstCoefficient);
				Byte[] bSecondCoefficient = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_SecondCoefficient, SecondCoefficient);
				Byte[] bBasePointG = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_BasePointG, BasePointG);
				Byte[] bOrderN = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_OrderN, OrderN);
				Byte[] bPrivateKey = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_PrivateKey, PrivateKey);
				Byte[] bCofactorH = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_CofactorH, CofactorH);
				
				// The KeyData tag is passed as a short, unlike the single-byte element tags, so a
				// different generateTLVObject overload encodes it.
				Byte[] bKeyData = libPCSC.TLVObject.generateTLVObject((short)libPCSC.eAPDU_TLV.SimpleECCImport_KeyData, SBConvert.Combine(bOID, bPrimeModulus, bFirstCoefficient, bSecondCoefficient, bBasePointG, bOrderN, bPrivateKey, bCofactorH));
				Byte[] bSecurityEnv = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_SecurityEnv, libPCSC.TLVObject.generateTLVObject((byte)0x84, KeyID));
				
				Byte[] mydata = SBConvert.Combine(bSecurityEnv, bKeyData);
				
				libPCSC.APDU myAPDU = new libPCSC.APDU((byte)libPCSC.eAPDU_CLA.TCOS,(byte)libPCSC.eAPDU_INS.StandardCommand_ImportKeyData, 0, 0, mydata);			
				libPCSC.RAPDU myRAPDU = new libPCSC.RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
				if (myRAPDU.is9000)
					return new CardResponse((byte)libPCSC.eAPDU_INS.StandardCommand_ImportKeyData, myRAPDU.StatusWord, myRAPDU.Response, "ImportKeyData");
				else
					return new CardResponse((byte)libPCSC.eAPDU_INS.StandardCommand_ImportKeyData, myRAPDU.StatusWord, myRAPDU.Response,"Unknown Error !","ImportKeyData");	

			}
			catch(Exception excp)
			{
				throw new SmartCardException("ImportKeydata()", excp.Message, true);
			}
		}
		/// <summary>
		/// Encodes the same elements in the same order as ImportKeyData, with PublicKey in place of
		/// the private key, inside a PublicKeyData TLV. The result is not sent as an import command
		/// but handed to writeBinaryFile, which decides where it is stored.
		/// </summary>
		public override CardResponse ImportPublicKeyData(Byte[] OID, Byte[] PrimeModulus, Byte[] FirstCoefficient, Byte[] SecondCoefficient, Byte[] BasePointG, Byte[] OrderN, Byte[] PublicKey, Byte[] CofactorH, string RNR)
		{
			if (!Connected)
				throw SmartCardException.NotConnected("ImportPublicKeyData()");
			
			try
			{
				
				Byte[] bOID = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_OID, OID);
				Byte[] bPrimeModulus = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_PrimeModulus, PrimeModulus);
				Byte[] bFirstCoefficient = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_FirstCoefficient, FirstCoefficient);
				Byte[] bSecondCoefficient = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_SecondCoefficient, SecondCoefficient);
				Byte[] bBasePointG = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_BasePointG, BasePointG);
				Byte[] bOrderN = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_OrderN, OrderN);
				Byte[] bPublicKey = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_PublicKey, PublicKey);
				Byte[] bCofactorH = libPCSC.TLVObject.generateTLVObject((byte)libPCSC.eAPDU_TLV.SimpleECCImport_CofactorH, CofactorH);
				
				Byte[] bData = libPCSC.TLVObject.generateTLVObject((short)libPCSC.eAPDU_TLV.SimpleECCImport_PublicKeyData, SBConvert.Combine(bOID, bPrimeModulus, bFirstCoefficient, bSecondCoefficient, bBasePointG, bOrderN, bPublicKey, bCofactorH));
				return this.writeBinaryFile(bData);
			}
			catch(Exception excp)
			{
				throw new SmartCardException("ImportPublicKeyData()", excp.Message, true);
			}
		}

		#endregion
		
		#region Card Informations

		/// <summary>
		/// Reads the application list from file 2F00 by default.
		/// </summary>
		public override string getCardType()
		{
			return getCardType(0x2F00);
		}

		/// <summary>
		/// Returns the cached type unless it is "" or CARDTYPE_UNDEFINED. Otherwise every listed
		/// application name is checked, and a later match overwrites an earlier one, so the last
		/// match wins. For example, a list ending in "NKS V3.0" gives NetKey30.
		/// </summary>
		public override string getCardType(short bFileID)
		{
			if (myCardType != "" && myCardType != SmartCard.CARDTYPE_UNDEFINED)
				return myCardType;
			Applications[] myAppls = this.ListApplications(bFileID);
			if (myAppls != null)
			{
				for (int i=0; i < myAppls.Length; i++)
				{
					if (myAppls[i].Name == "NKS V2.0")
						myCardType = AppIDs.Netkey2T;
					if (myAppls[i].Name == "NKS V2.1")
						myCardType = AppIDs.E4NetKey;
					if (myAppls[i].Name == "NKS V2.2")
						myCardType = AppIDs.E4NetKeyV2;
					if (myAppls[i].Name == "NKS V3.0")	    
						myCardType = AppIDs.NetKey30;
					if (myAppls[i].Name == "NKS V3.1")
						myCardType = AppIDs.SignatureCard;
					if (myAppls[i].Name == "TCKEY V1.0")
						myCardType = AppIDs.IDKey1;
					if (myAppls[i].Name == "TCKEY V1.1")
						myCardType = AppIDs.IDLM4;
						
				}
			}
			// An undefined type with no matching application becomes CARDTYPE_UNKNOWN and is
			// cached. A type that starts as "" with no match stays "", and the applications are
			// listed again on the next call.
			if (myCardType == SmartCard.CARDTYPE_UNDEFINED)
				myCardType = SmartCard.CARDTYPE_UNKNOWN;
			return myCardType;
		}
		/// <summary>
		/// Reads the number from file 2F02 by default.
		/// </summary>
		public override string getCardNumber()
		{
			 byte[] aFileID = new byte[2];
			 aFileID[0] = 0x2f;
			 aFileID[1] = 0x02;

			return getCardNumber(aFileID);
		}
		/// <summary>
		/// Selects the MF, then the file, reads it, parses one TLV, converts its value to hex text
		/// and drops the final character. Any failed step leaves "Unknown Number". The transaction
		/// is released in finally even if TLV parsing throws.
		/// </summary>
		public override string getCardNumber(Byte[] bFileID)
		{
			this.BeginTransaction();
			string cardnumber = "Unknown Number";
			try
			{
				if (this.SelectMF().Success) 
				{
					if (this.SelectFilebyID(bFileID).Success)
					{
						CardResponse myRet = this.readBinaryFile();
						if (myRet.Success)
						{
							Byte[] bData = myRet.Response;
							if (bData != null)
							{
								libPCSC.TLVObject myTLVNumber = new libPCSC.TLVObject(bData);
								if (myTLVNumber != null)
								{
									string tmp = libPCSC.HelperClass.HexValuesToHexString(myTLVNumber.Value);
									if (tmp.Length > 0)
										cardnumber = tmp.Remove(tmp.Length-1);
								}
							}
						}
					}
				}
			}
			finally
			{
				this.EndTransaction();
			}
			return cardnumber;
		}

		/// <summary>
		/// Sends GET CARD INFO with the TCOS class byte and the requested info selector as P1.
		/// Success requires 9000, and the response bytes are returned as they come.
		/// </summary>
		protected override CardResponse getCardInfo(Types.CardInfo InfoByte)
		{
			if (!this.Connected)
				throw SmartCardException.NotConnected("getCardInfo()");
			
			APDU myAPDU = new APDU((byte)eAPDU_CLA.TCOS,(byte)eAPDU_INS.TCOS_GetCardInfo,(byte) InfoByte,0,null,true);
			RAPDU myRAPDU = new RAPDU(this.pcscWrapper.Transmit(iCard,myAPDU.COMMAND, dwProtocol)); 
			if (myRAPDU.is9000)			
				return new CardResponse((byte)eAPDU_INS.TCOS_GetCardInfo, myRAPDU.StatusWord, myRAPDU.Response,"getCardInfo");
			else
				return new CardResponse((byte)eAPDU_INS.TCOS_GetCardInfo,myRAPDU.StatusWord,myRAPDU.Response,"Unknown Error !","getCardInfo");	
		}

		#endregion
		
	}
}
