/*
 * Drives HBA and SMC type smart cards over PC/SC. It builds command APDUs and sends them through
 * pcscWrapper.Transmit, or through SCardControl for PIN-pad entry, then wraps the status word and
 * any data in CardResponse or PIN/PUK status objects. It specialises the ISO 7816 base class:
 * every file control parameter this class creates or parses is an FCP_TCOS3, and the card type is
 * derived from the card number read from file 2F02. Several operations group their commands in
 * BeginTransaction/EndTransaction and select the master file or an application first, because
 * later commands act on the card's current selection. The TCOS check and the card type are
 * computed once and cached in fields.
 */
using System;
using System.Runtime.InteropServices;

namespace libSmartCard
{
  /// <summary>
  /// Exposed to COM. Most card-command methods below throw SmartCardException.NotConnected when
  /// Connected is false; the PIN-pad methods instead check reader support flags.
  /// </summary>
  [ComVisible(true)]
  public class SmartCard_HBA_Base : SmartCard_ISO7816
  {
  /// <summary>
  /// Null until the TCOS property is first read, then holds the cached result of isTCOSCard.
  /// </summary>
  private bool? isTCOS;
    /// <summary>
    /// Passes the PC/SC context, reader name and wrapper type straight to the ISO 7816 base
    /// constructor.
    /// </summary>
    public SmartCard_HBA_Base(System.UIntPtr Context, string Reader, System.Type wrapperType) : base(Context, Reader, wrapperType) { }

    /// <summary>
    /// Hides the base static check, because static members cannot be overridden. An ATR is accepted
    /// only when isHBACard returns exactly 3; any other result gives false.
    /// </summary>
    public static new bool isValidCard(byte[] bATR)
    {
      if (isHBACard(bATR) == 3)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Always rejects card-info bytes, so this class is never chosen on the basis of card info
    /// alone.
    /// </summary>
    public static new bool isValidCardInfo(byte[] bCardInfo)
    {
      return false;
    }

    /// <summary>
    /// Computed lazily on first read, which needs a connected card and sends commands to it. If
    /// isTCOSCard throws, nothing is stored, so the next read tries again.
    /// </summary>
    public override bool TCOS { get {
        if (!isTCOS.HasValue) { isTCOS = isTCOSCard(); }
        return isTCOS.Value; } }

    /// <summary>
    /// Unconditionally reports this card as HBA; callers can branch on it without talking to the
    /// card.
    /// </summary>
    public override bool isHBA()
    { return true; }

    /// <summary>
    /// Decides TCOS by reading EF 2F01 below the master file and checking that the value of the TLV
    /// object found at "D310" starts with "TSYSITCOSFC20". If the file cannot be selected or read,
    /// the result is false. Every exit path after BeginTransaction calls EndTransaction.
    /// </summary>
    private bool isTCOSCard()
    {
      if (!Connected)
        throw SmartCardException.NotConnected("activateFile()");

      byte[] bData = { 0x2F, 0x01 };
      // SELECT with P1 0x02 and P2 0x0C selects an elementary file under the current directory
      // without returning file information, so the master file must already be selected.
      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0xA4, 0x02, 0x0C, bData);

      BeginTransaction();
      // Resets the selection to the master file so that the relative select of 2F01 resolves from
      // the root.
      SelectMF();
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (rapdu.is9000)
      {
        // Reads the selected file, passing 0xffff as the length argument.
        CardResponse FResult = readBinaryFile(0xffff);

        EndTransaction();

        if (FResult.Success)
        {
          // Finds the tag in the hex string, where each byte takes two characters, so the byte
          // offset is index/2; for example, a match at character 20 starts at byte 10.
          int index = FResult.ResponseHexString.IndexOf("D310");

          byte[] subbytes = new Byte[18];
          // At least 18 bytes must remain from that offset, otherwise Array.Copy throws.
          Array.Copy(FResult.Response, index/2, subbytes, 0, 18);

          libPCSC.TLVObject obj = new libPCSC.TLVObject(subbytes);
          // Converts the TLV value bytes to text so the type prefix can be compared as a string.
          string type = libPCSC.HelperClass.HexValuesToString(obj.Value);

          if (type.StartsWith("TSYSITCOSFC20"))
          {
              return true;
          }
          return false;
        }
        return false;
      }
      // Closes the transaction on the path where the select failed; the success path closed it
      // right after reading.
      EndTransaction();
      return false;
    }

    /// <summary>
    /// Parses every FCP returned by a select as a TCOS3 structure, whatever file it describes.
    /// </summary>
    public override Types.FCP getFCPFromData(byte[] bData)
    {
      return new Types.FCP_TCOS3(bData);
    }


    /// <summary>
    /// Factory for a binary-file FCP; it only forwards its arguments to the FCP_TCOS3 constructor.
    /// </summary>
    public override Types.FCP createBinaryFCP(
        short FileSize,
        ushort FileID,
        byte ShortEF,
        Types.LifeCycleStatus LifeCycle,
        Types.InternalFileType FileType,
        bool KeyData,
        bool PasswordData,
        Types.ACL AcccessRules
    )
    {
      return new Types.FCP_TCOS3(
          FileSize,
          FileID,
          ShortEF,
          LifeCycle,
          FileType,
          KeyData,
          PasswordData,
          AcccessRules
      );
    }

    /// <summary>
    /// Factory for a record-file FCP; adds the record length, record count and file descriptor to
    /// the binary arguments.
    /// </summary>
    public override Types.FCP createRecordFCP(
        short FileSize,
        ushort FileID,
        short RecordLength,
        byte RecordCount,
        byte ShortEF,
        Types.FileDescriptor Descriptor,
        Types.LifeCycleStatus LifeCycle,
        Types.InternalFileType FileType,
        bool KeyData,
        bool PasswordData,
        Types.ACL AcccessRules
    )
    {
      return new Types.FCP_TCOS3(
          FileSize,
          FileID,
          RecordLength,
          RecordCount,
          ShortEF,
          Descriptor,
          LifeCycle,
          FileType,
          KeyData,
          PasswordData,
          AcccessRules
      );
    }

    /// <summary>
    /// Factory for a directory FCP built from the directory name, file ID, life cycle and access
    /// rules.
    /// </summary>
    public override Types.FCP createDirectoryFCP(
        byte[] DirectoryName,
        ushort FileID,
        Types.LifeCycleStatus LifeCycle,
        Types.ACL AcccessRules
    )
    {
      return new Types.FCP_TCOS3(
          DirectoryName,
          FileID,
          LifeCycle,
          AcccessRules
      );
    }


    // ISO 7816

    public override CardResponse activateFile()
    {
      // Activates the currently selected file by sending INS 0x44 with no data. A status of 9000
      // gives a success response; any other status word gives an error response carrying that
      // status word.
      if (!Connected)
        throw SmartCardException.NotConnected("activateFile()");

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0x44, 0x00, 0x00, null);

      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (rapdu.is9000)
        return new CardResponse(0x44, rapdu.StatusWord, rapdu.Response, "activateFile");
      return new CardResponse(0x44, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "activateFile");
    }

    /// <summary>
    /// Deactivates the currently selected file with INS 0x04, reporting success only on 9000.
    /// </summary>
    public override CardResponse deActivateFile()
    {
      if (!Connected)
        throw SmartCardException.NotConnected("deActivateFile()");

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0x04, 0x00, 0x00, null);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (rapdu.is9000)
        return new CardResponse(0x04, rapdu.StatusWord, rapdu.Response, "deActivateFile");
      return new CardResponse(0x04, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "deActivateFile");
    }

    /// <summary>
    /// Replaces a binary file with one sized to the new data, then writes the data into it. Each
    /// failed step before the delete returns the preset "Unknown Error !" response, so the card is
    /// left unchanged in those cases.
    /// </summary>
    public override CardResponse writeBinaryFileResize(byte[] bData, byte[] bFileID)
    {
      // A null payload is rejected before any card command is sent.
      if (bData == null)
        return new CardResponse(0xD6, 0x0000, null, "Invalid Input !", "writeBinaryFile");

      CardResponse result = new CardResponse(0xd6, 0x0000, null, "Unknown Error !", "writeBinaryFileResize");
      // Selecting with an FCP request both makes the file current, which the delete and write
      // depend on, and returns its parameters.
      CardResponse sresult = SelectFilebyID(bFileID, libPCSC.eFileInfo.FileInfo_FCP);
      if (!sresult.Success) return result;
      byte[] file = sresult.Response;
      if (file == null) return result;
      Types.FCP fcp = getFCPFromData(file);
      if (fcp == null) return result;
      if (!fcp.isBinaryFile) return result;

      // Deletes the currently selected file, which is the one just selected. The delete result is
      // not checked, so the create below reports any conflict.
      deleteFile();

      // Keeps the file ID, short EF, life cycle, type and key/password flags of the old file, but
      // takes the size from bData.Length cast to short and always applies the
      // ACL.Certificate_TCOS3 access rules.
      Types.FCP newfcp = new Types.FCP_TCOS3((short)bData.Length, fcp.FileIDAsShort, fcp.ShortEF, fcp.LifeCycle,
          fcp.FileType, fcp.isKeyFile, fcp.isPasswordFile, Types.ACL.Certificate_TCOS3);

      // A failed create is returned with the card's instruction and status word, and nothing is
      // written.
      CardResponse cresult = createFile(newfcp);

      if (!cresult.Success) return new CardResponse(cresult.Instruction, cresult.SW, cresult.Response, "Error while creating File!", "writeBinaryFileResize");

      // Writes the data into the newly created file, which the write relies on being the current
      // selection.
      return writeBinaryFile(bData);
    }

    /// <summary>
    /// Overwrites a binary file with fillByte for its full FCP size, inside one transaction. Every
    /// early return ends the transaction first.
    /// </summary>
    public override CardResponse emptyFile(byte[] bFileID)
    {
      BeginTransaction();

      // Returned unchanged when the select, FCP parsing or binary-file check fails.
      CardResponse result = new CardResponse(0xd2, 0x0000, null, "Unknown Error !", "writeBinaryFileResize");
      CardResponse sresult = SelectFilebyID(bFileID, libPCSC.eFileInfo.FileInfo_FCP);
      if (!sresult.Success) { EndTransaction(); return result; }
      byte[] file = sresult.Response;
      if (file == null) { EndTransaction(); return result; }
      Types.FCP fcp = getFCPFromData(file);
      if (fcp == null) { EndTransaction(); return result; }
      if (!fcp.isBinaryFile) { EndTransaction(); return result; }

      // The buffer length follows the file's FCP size; for example, a FileSize of 10 writes 10
      // copies of fillByte.
      byte[] emptyData = new byte[fcp.FileSize];
      for (int i = 0; i < emptyData.Length; i++) { emptyData[i] = fillByte; }

      result = writeBinaryFile(emptyData);

      EndTransaction();

      return result;
    }

    /// <summary>
    /// Deletes the file named by bFileID, using DELETE FILE (INS 0xE4) with P1 0x02 and the ID as
    /// data.
    /// </summary>
    public override CardResponse deleteFile(byte[] bFileID)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("deleteFile()");

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0xE4, 0x02, 0x00, bFileID);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (rapdu.is9000)
        return new CardResponse(0xE4, rapdu.StatusWord, rapdu.Response, "deleteFile");
      return new CardResponse(0xE4, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "deleteFile");
    }

    /// <summary>
    /// Deletes the currently selected file, using INS 0xE4 with P1 0x00 and no data.
    /// </summary>
    public override CardResponse deleteFile()
    {
      if (!Connected)
        throw SmartCardException.NotConnected("deleteFile()");

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0xE4, 0x00, 0x00, null);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (rapdu.is9000)
        return new CardResponse(0xE4, rapdu.StatusWord, rapdu.Response, "deleteFile");
      return new CardResponse(0xE4, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "deleteFile");
    }

    /// <summary>
    /// Sends CREATE FILE (INS 0xE0) whose data is the FCP bytes, followed by the optional FCI and
    /// FMD bytes in that order. A null FCI or FMD is simply left out.
    /// </summary>
    public override CardResponse createFile(Types.FCP fileFCP, byte[] bFCI, byte[] bFMD)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("createFile()");

      System.Collections.Generic.List<byte> tosend = new System.Collections.Generic.List<byte>();

      tosend.AddRange(fileFCP.DATA);

      if (bFCI != null)
        tosend.AddRange(bFCI);

      if (bFMD != null)
        tosend.AddRange(bFMD);

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0xE0, 0x00, 0x00, tosend.ToArray());
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (rapdu.is9000)
        return new CardResponse(0xE0, rapdu.StatusWord, rapdu.Response, "createFile");
      return new CardResponse(0xE0, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "createFile");
    }

    /// <summary>
    /// Sends SEARCH RECORD (INS 0xA2) with bData, building the APDU with its extra true flag.
    /// </summary>
    public override CardResponse searchRecord(byte[] bData)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("searchRecord()");

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0xA2, 0x00, 0x00, bData, true);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      // Besides 9000, the ISO 7816-4 status words 6282 and 6A83 are also returned as successful,
      // so callers must inspect the status word to tell a hit from a miss.
      if (rapdu.is9000 || rapdu.StatusWord == 0x6282 || rapdu.StatusWord == 0x6a83)
        return new CardResponse(0xA2, rapdu.StatusWord, rapdu.Response, "searchRecord");
      return new CardResponse(0xA2, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "searchRecord");
    }

    /// <summary>
    /// Runs a symmetric operation in two steps. First a MANAGE SECURITY ENVIRONMENT set (INS 0x22,
    /// P1 0x81, P2 0xB8) names the algorithm and key, then PERFORM SECURITY OPERATION (INS 0x2A)
    /// processes bData. If the first step fails, the second is not sent.
    /// </summary>
    public override CardResponse DoDES3(bool Encryption, byte AlgoID, byte KeyID, byte[] bData)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("DoDES3()");

      // Two TLV objects: tag 80 carries AlgoID and tag 83 carries KeyID, each one byte long.
      byte[] MSE = { 0x80, 0x01, AlgoID, 0x83, 0x01, KeyID };
      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0x22, 0x81, 0xB8, MSE);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (!rapdu.is9000) return new CardResponse(0x22, rapdu.StatusWord, rapdu.Response, "MSE Set failed !", "DoDES3");

      // The P1/P2 pair is swapped between decryption, the default, and encryption.
      byte p1 = 0x80;
      byte p2 = 0x86;
      if (Encryption)
      {
        p1 = 0x86;
        p2 = 0x80;
      }

      apdu = new libPCSC.APDU(0x00, 0x2A, p1, p2, bData, true);
      rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
      if (rapdu.is9000)
        return new CardResponse(0x2A, rapdu.StatusWord, rapdu.Response, "DoDES3");
      return new CardResponse(0x2A, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "DoDES3");
    }

    /// <summary>
    /// Imports an elliptic-curve private key. It sends the domain parameters and private key in one
    /// proprietary command (CLA 0x80, INS 0x54) and reports success only on 9000.
    /// </summary>
    public override CardResponse ImportKeyData(
        byte KeyID,
        byte[] OID,
        byte[] PrimeModulus,
        byte[] FirstCoefficient,
        byte[] SecondCoefficient,
        byte[] BasePointG,
        byte[] OrderN,
        byte[] PrivateKey,
        byte[] CofactorH,
        string RNR)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("ImportKeyData()");

      try
      {
        // Each parameter becomes its own TLV object: tag 06 for the OID, then tags 81 to 87 in the
        // fixed order prime, coefficients, base point, order, private key and cofactor.
        byte[] tempA = libPCSC.TLVObject.generateTLVObject(0x06, OID);
        byte[] tempB = libPCSC.TLVObject.generateTLVObject(0x81, PrimeModulus);
        byte[] tempC = libPCSC.TLVObject.generateTLVObject(0x82, FirstCoefficient);
        byte[] tempD = libPCSC.TLVObject.generateTLVObject(0x83, SecondCoefficient);
        byte[] tempE = libPCSC.TLVObject.generateTLVObject(0x84, BasePointG);
        byte[] tempF = libPCSC.TLVObject.generateTLVObject(0x85, OrderN);
        byte[] tempG = libPCSC.TLVObject.generateTLVObject(0x86, PrivateKey);
        byte[] tempH = libPCSC.TLVObject.generateTLVObject(0x87, CofactorH);
        byte[] dat = SBConvert.Combine(tempA, tempB, tempC, tempD, tempE, tempF, tempG, tempH);
        // The concatenated parameters are wrapped in a single 7F48 constructed object.
        byte[] tempOP = libPCSC.TLVObject.generateTLVObject(0x7F48, dat);

        // The key reference is a B8 template holding an 84 object with KeyID, and it is placed
        // before the key object in the command data.
        byte[] tempKID = libPCSC.TLVObject.generateTLVObject(0xB8, libPCSC.TLVObject.generateTLVObject(0x84, KeyID));

        byte[] tobesent = SBConvert.Combine(tempKID, tempOP);
        libPCSC.APDU apdu = new libPCSC.APDU(0x80, 0x54, 0x00, 0x00, tobesent);
        libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));
        if (rapdu.is9000)
          return new CardResponse(0x54, rapdu.StatusWord, rapdu.Response, "ImportKeyData");
        return new CardResponse(0x54, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "ImportKeyData");
      }
      catch (System.Exception e)
      {
        // Any exception while encoding or transmitting is rethrown as a SmartCardException
        // carrying only the original message.
        throw new SmartCardException("ImportKeydata()", e.Message, true);
      }
    }

    /// <summary>
    /// Encodes public elliptic-curve key data in the same TLV layout as ImportKeyData, with the
    /// public key under tag 86.
    /// </summary>
    public override CardResponse ImportPublicKeyData(
        byte[] OID,
        byte[] PrimeModulus,
        byte[] FirstCoefficient,
        byte[] SecondCoefficient,
        byte[] BasePointG,
        byte[] OrderN,
        byte[] PublicKey,
        byte[] CofactorH,
        string RNR)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("ImportPublicKeyData()");

      try
      {
        byte[] tempA = libPCSC.TLVObject.generateTLVObject(0x06, OID);
        byte[] tempB = libPCSC.TLVObject.generateTLVObject(0x81, PrimeModulus);
        byte[] tempC = libPCSC.TLVObject.generateTLVObject(0x82, FirstCoefficient);
        byte[] tempD = libPCSC.TLVObject.generateTLVObject(0x83, SecondCoefficient);
        byte[] tempE = libPCSC.TLVObject.generateTLVObject(0x84, BasePointG);
        byte[] tempF = libPCSC.TLVObject.generateTLVObject(0x85, OrderN);
        byte[] tempG = libPCSC.TLVObject.generateTLVObject(0x86, PublicKey);
        byte[] tempH = libPCSC.TLVObject.generateTLVObject(0x87, CofactorH);
        byte[] dat = SBConvert.Combine(tempA, tempB, tempC, tempD, tempE, tempF, tempG, tempH);
        // Wraps the objects in 7F49 instead of 7F48.
        byte[] tempOP = libPCSC.TLVObject.generateTLVObject(0x7F49, dat);

        // Unlike the private-key import, this writes to whatever binary file is currently
        // selected, so the caller must select the target file first.
        return writeBinaryFile(tempOP);
      }
      catch (System.Exception e)
      {
        throw new SmartCardException("ImportPublicKeyData()", e.Message, true);
      }
    }

    /// <summary>
    /// Determines the card type on first call and caches it in myCardType; later calls return the
    /// cached value without talking to the card.
    /// </summary>
    public override string getCardType()
    {
      if (myCardType == CARDTYPE_UNDEFINED)
      {
        // The file ID passed here does not affect the result, because getCardType(short) looks the
        // type up from the card number.
        myCardType = getCardType(0x2F00);
      }

      return myCardType;
    }

    /// <summary>
    /// Gets the Card type by the first 10 digits of the card number.
    /// More declarations were right at the time, of this function created,
    /// but may be change in time.
    /// </summary>
    /// <param name="CardNumber">Number of the card</param>
    /// <returns>the real card type name or CARDTYPE_UNKNOWN</returns>
    public string getHBACardType(string CardNumber)
    {
      // A number from a failed read such as "Unknown Number" fails this prefix check and yields
      // CARDTYPE_UNKNOWN. CardNumber must be non-null and at least 5 characters long, otherwise
      // Substring throws.
      if (!CardNumber.Substring(0, 5).Equals("80276"))
      {
        return CARDTYPE_UNKNOWN;
      }

      // From here on, the number must have at least 10 characters. Each known 10-digit prefix maps
      // to one AppIDs constant, and anything else falls through to CARDTYPE_UNKNOWN.
      if (CardNumber.Substring(0, 10).Equals("8027600108"))
      {
        return AppIDs.HBA_eArzt;
      }
      if (CardNumber.Substring(0, 10).Equals("8027600109"))
      {
        return AppIDs.HBA_ePsycho;
      }
      if (CardNumber.Substring(0, 10).Equals("8027600110"))
      {
        return AppIDs.HBA_eZahnarzt;
      }
      if (CardNumber.Substring(0, 10).Equals("8027600279"))
      {
        return AppIDs.SMC_ZahnPraxis;
      }
      if (CardNumber.Substring(0, 10).Equals("8027600173"))
      {
        return AppIDs.SMC_DKTIG;
      }
      if (CardNumber.Substring(0, 10).Equals("8027600271"))
      {
        return AppIDs.SMC_Praxis;
      }
      if (CardNumber.Substring(0, 10).Equals("8027688311"))
      {
        return AppIDs.SMC_Test;
      }

      return CARDTYPE_UNKNOWN;
    }

    /// <summary>
    /// PIN2 always gives "PUK". Otherwise the PIN name depends on the card type and on whether
    /// AppID is AppIDs.SigG ("D27600006601").
    /// </summary>
    public string getPinName(string CardNumber, string AppID, bool PIN2)
    {
      if (PIN2)
      {
        return "PUK";
      }

      // The card number is classified through getHBACardType, so a number outside the listed
      // prefixes skips both groups and gets the generic name "PIN".
      switch (getHBACardType(CardNumber))
      {
        case AppIDs.HBA_eArzt:
        case AppIDs.HBA_ePsycho:
        case AppIDs.HBA_eZahnarzt:
        case AppIDs.HBA:
          if (AppID != AppIDs.SigG)
            return "PIN.CH";
          else
            return "PIN.QES";
        case AppIDs.SMC_DKTIG:
        case AppIDs.SMC_Praxis:
        case AppIDs.SMC_ZahnPraxis:
        case AppIDs.SMC_Test:
          if (AppID != AppIDs.SigG)
            return "PIN.SMC";
          else
            return "PIN.CONF";
      }

      return "PIN";
    }

    /// <summary>
    /// Returns the cached type when one is set; otherwise it reads the card number and classifies
    /// it without storing the result.
    /// </summary>
    public override string getCardType(short bFileID)
    {
      if (myCardType != CARDTYPE_UNDEFINED)
      {
        return myCardType;
      }

      // Reads the number from EF 2F02, which opens and closes its own transaction.
      string cardNumber = getCardNumber();
      return getHBACardType(cardNumber);
    }

    /// <summary>
    /// Uses EF 2F02 as the card-number file.
    /// </summary>
    public override string getCardNumber()
    {
      byte[] eFSMCK = { 0x2F, 0x02 }; //HBA
      return getCardNumber(eFSMCK);
    }

    /// <summary>
    /// Reads the card number as the hex string of the TLV value stored in the given file under the
    /// master file. Any failed step leaves the default "Unknown Number".
    /// </summary>
    public override string getCardNumber(byte[] bFileID)
    {
      BeginTransaction();

      string sCardNumber = "Unknown Number";
      try
      {
        // Each step runs only if the previous one succeeded: select the master file, select the
        // file, then read it.
        if (SelectMF().Success)
        {
          if (SelectFilebyID(bFileID).Success)
          {
            CardResponse result = readBinaryFile();
            if (result.Success)
            {
              byte[] data = result.Response;
              if (data != null)
              {
                libPCSC.TLVObject obj = new libPCSC.TLVObject(data);
                if (obj != null)
                {
                  // Converts each value byte to two hex characters; for example, the bytes 80 27
                  // give "8027". An empty value keeps the default.
                  string csd = libPCSC.HelperClass.HexValuesToHexString(obj.Value);
                  if (csd.Length > 0)
                  {
                    sCardNumber = csd;
                  }
                }
              }
            }
          }
        }
      }
      finally
      {
        // The finally block ends the transaction even if a select, read or TLV parse throws.
        EndTransaction();
      }

      return sCardNumber;
    }

    /// <summary>
    /// Queries card information with the proprietary command CLA 0x80, INS 0xAA, where P1 is the
    /// requested CardInfo value and P2 is 0x01.
    /// </summary>
    protected override CardResponse getCardInfo(Types.CardInfo InfoByte)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("getCardInfo()");

      BeginTransaction();

      libPCSC.APDU apdu = new libPCSC.APDU(0x80, 0xAA, (byte)InfoByte, 0x01, null, true);            
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));            

      // The transaction is ended before the status is examined, so it is closed on both outcomes.
      EndTransaction();

      if (rapdu.is9000)
        return new CardResponse(0xAA, rapdu.StatusWord, rapdu.Response, "getCardInfo");
      
      return new CardResponse(0xAA, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "getCardInfo");
    }

    /// <summary>
    /// Returns the verification status of a password by sending VERIFY without data, then wraps the
    /// status word in a PinStatus_HBA.
    /// </summary>
    public override PinStatus getPinStatus(byte bPWDID)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("getPinStatus()");

      // IDs 0x02 and 0x82 are treated as PUK queries: 0x02 is passed on as 0x01 and 0x82 as 0x81,
      // with no transaction opened here.
      if (bPWDID == 0x02 || bPWDID == 0x82)
        return getPukStatus(bPWDID -= 0x01);

      BeginTransaction();

      SelectMF();
      // The else belongs to the inner if, so an application is selected only for ID 0x81. The four
      // SMC types use D27600014607; every other value of myCardType, including an undetermined
      // one, uses AppIDs.SigG. A failed select is reported through its own status word.
      if (bPWDID == 0x81)
        if (myCardType == AppIDs.SMC_DKTIG || myCardType == AppIDs.SMC_Praxis || myCardType == AppIDs.SMC_Test || myCardType == AppIDs.SMC_ZahnPraxis)
        {
          CardResponse sresult = SelectApplicationbyAppID("D27600014607");
          if (!sresult.Success)
          {
            EndTransaction();
            return new PinStatus_HBA((ushort)sresult.SW);
          }
        }
        else
        {
          CardResponse sresult = SelectApplicationbyAppID(AppIDs.SigG);
          if (!sresult.Success)
          {
            EndTransaction();
            return new PinStatus_HBA((ushort)sresult.SW);
          }
        }

      // VERIFY with CLA 0x80 and no data, so no PIN is transmitted and only the status word is
      // used.
      libPCSC.APDU apdu = new libPCSC.APDU(0x80, 0x20, 0x00, bPWDID, null);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));

      EndTransaction();

      return new PinStatus_HBA((ushort)rapdu.StatusWord);
    }

    /// <summary>
    /// Returns the PUK state for a password. It gives -2 when the card is not TCOS, and -1 when the
    /// list command fails or its answer has no tag 92.
    /// </summary>
    public PinStatus getPukStatus(byte bPWDID)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("getPinStatus()");

      // Reading TCOS may itself transmit commands and open a transaction the first time.
      if (!TCOS)
        return new PukStatus_HBA(-2);

      BeginTransaction();

      SelectMF();
      // Selects the application for ID 0x81 exactly as getPinStatus does; on failure it returns a
      // PinStatus_HBA rather than a PukStatus_HBA.
      if (bPWDID == 0x81)
        if (myCardType == AppIDs.SMC_DKTIG || myCardType == AppIDs.SMC_Praxis || myCardType == AppIDs.SMC_Test || myCardType == AppIDs.SMC_ZahnPraxis)
        {
          CardResponse sresult = SelectApplicationbyAppID("D27600014607");
          if (!sresult.Success)
          {
            EndTransaction();
            return new PinStatus_HBA((ushort)sresult.SW);
          }
        }
        else
        {
          CardResponse sresult = SelectApplicationbyAppID(AppIDs.SigG);
          if (!sresult.Success)
          {
            EndTransaction();
            return new PinStatus_HBA((ushort)sresult.SW);
          }
        }

      // Data 83 01 xx names the password whose PUK is asked as the object to be queried by the
      // card-specific list command 0x80 0xAA.
      byte[] data = { 0x83, 0x01, bPWDID };

      // Proprietary list command with P1 0x09 and an expected length of 0xFFFF, asking for the
      // object named in data.
      libPCSC.APDU apdu = new libPCSC.APDU(0x80, 0xAA, 0x09, 0x00, data, 0xFFFF);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));

      EndTransaction();

      if (rapdu.is9000)
      {
        libPCSC.TLVObject obj = new libPCSC.TLVObject(rapdu.Response);

        // The counter is expected in a tag 92 sub-object of the response TLV.
        libPCSC.TLVObject secondary = obj.getSubObject(0x92);
        if (secondary == null)
        {
          return new PukStatus_HBA(-1);
        }

        byte[] value = secondary.Value;
        // Only the first value byte is used as the PUK status.
        return new PukStatus_HBA(value[0]);
      }

      return new PukStatus_HBA(-1);
    }

    /// <summary>
    /// Sends RESET RETRY COUNTER (INS 0x2C) for a password, selecting its application first when
    /// the ID is 0x81. bPWDOld is the reset code and is required.
    /// </summary>
    public override CardResponse resetPin(byte bPWDID, byte[] bPWDOld, byte[] bPWDNew)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("resetPin()");

      if (bPWDOld == null)
      {
        return new CardResponse(0x24, 0x0000, null, "Wrong Parameters !", "resetPin");
      }

      byte bP1;
      byte[] bInput;

      // With no new PIN, P1 0x01 sends only the 8-byte block of the reset code. Otherwise P1 0x00
      // sends the reset code block followed by the new PIN block, 16 bytes in all.
      if (bPWDNew == null)
      {
        bP1 = 0x01;
        bInput = createFormat2PinBlock(bPWDOld);
      }
      else
      {
        bP1 = 0x00;
        // Both blocks are built before the transaction begins, so a PIN with the wrong length
        // throws without leaving a transaction open.
        bPWDOld = createFormat2PinBlock(bPWDOld);
        bPWDNew = createFormat2PinBlock(bPWDNew);

        bInput = new byte[bPWDOld.Length + bPWDNew.Length];
        bPWDOld.CopyTo(bInput, 0);
        bPWDNew.CopyTo(bInput, bPWDOld.Length);
      }

      BeginTransaction();

      // PIN 0x81 lives in its application, which is selected first (as in getPinStatus).
      if (bPWDID == 0x81)
      {
        // The SMC types use D27600014607 and all other types use AppIDs.SigG, the same choice as
        // in getPinStatus.
        CardResponse sresult = SelectApplicationbyAppID(myCardType == AppIDs.SMC_DKTIG || myCardType == AppIDs.SMC_Praxis || myCardType == AppIDs.SMC_Test || myCardType == AppIDs.SMC_ZahnPraxis ? "D27600014607" : AppIDs.SigG);
        if (!sresult.Success)
        {
          EndTransaction();
          return new CardResponse(0x24, sresult.SW, null, "Select Application failed", "resetpin");
        }
      }

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0x2C, bP1, bPWDID, bInput);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));

      EndTransaction();

      if (rapdu.is9000)
        return new CardResponse(0x2c, rapdu.StatusWord, rapdu.Response, "resetPin");
      else
        return new CardResponse(0x2c, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "resetPin");
    }

    /// <summary>
    /// Has the reader's PIN pad run a reset-retry-counter command from a fixed control block,
    /// either in one direct call or as a start/finish pair. Only a 2-byte reply is treated as a
    /// card status word.
    /// </summary>
    public override CardResponse resetPinPinPad(byte bPWDID, int iMinLen, int iMaxLen)
    {
      if (!SupportsModifyPinPad)
        return new CardResponse(0x2c, 0x6400, null, "PinPad not supported !", "ResetPinPinPad");

      // iMinLen and iMaxLen are not written into this block; only its last byte changes.
      byte[] APDU = { 0x1E, 0x05, 0x89, 0x47, 0x04, 0x00, 0x00, 0x0C, 0x06, 0x03, 0x02, 0x03, 0x09, 0x04, 0x00, 0x01, 0x02, 0x00, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00, 0x00, 0x2C, 0x00, 0x00 };

      // Index 27 is the last byte of the block and receives the password reference.
      APDU[27] = bPWDID;

      byte[] pResult = null;
      if (myFeatures.ModifyPinDirect)
      {
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pModifyPinDirect, APDU, (UIntPtr)APDU.Length);
      }
      else if (myFeatures.ModifyPin)
      {
        // Finish is called straight after start, with no key polling in between, and only the
        // finish reply is evaluated.
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pModifyPinStart, APDU, (UIntPtr)APDU.Length);
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pModifyPinFinish, null, UIntPtr.Zero);
      }

      if ((pResult != null) && (pResult.Length == 2))
      {
        // Combines the two bytes into a status word; for example, 0x63 0xC2 gives 0x63C2.
        int result = (pResult[0] << 8) + pResult[1];
        if (result != 0x9000)
          return new CardResponse(0x2c, (short)result, pResult, "Unknown Error !", "resetPinPinPad");

        return new CardResponse(0x2c, (short)result, pResult, "resetPinPinPad");
      }

      // No supported feature, or a reply that is not exactly 2 bytes, ends here with status
      // 0x0000.
      return new CardResponse(0x20, 0x0000, null, "Unknown Error !", "resetPinPinPad");
    }

    /// <summary>
    /// Always returns null rather than a CardResponse, so callers must handle null.
    /// </summary>
    public override CardResponse initPinPinPad(byte bPWDID, byte[] bNullPin, int iMinLen, int iMaxLen)
    {
      return null;
    }

    /// <summary>
    /// Has the PIN pad run CHANGE REFERENCE DATA from a fixed block, with the password reference in
    /// the last byte, index 27. It uses either one direct call or start, optional key polling, then
    /// finish.
    /// </summary>
    public override CardResponse ChangePinPinPad(byte bPWDID, int iMinLen, int iMaxLen)
    {
      if (!SupportsModifyPinPad)
        return new CardResponse(0x2c, 0x6400, null, "PinPad not supported !", "ChangePinPinPad");

      byte[] APDU = { 0x1E, 0x05, 0x89, 0x47, 0x04, 0x00, 0x00, 0x0C, 0x06, 0x03, 0x02, 0x03, 0x09, 0x04, 0x00, 0x01, 0x02, 0x00, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00, 0x00, 0x24, 0x00, 0x00 };

      APDU[27] = bPWDID;

      byte[] pResult = null;
      if (myFeatures.ModifyPinDirect)
      {
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pModifyPinDirect, APDU, (UIntPtr)APDU.Length);
      }
      else if (myFeatures.ModifyPin)
      {
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pModifyPinStart, APDU, (UIntPtr)APDU.Length);

        // When the reader reports key presses, the loop polls until Enter, ESC, Cancel or right
        // arrow ends it, or a poll returns null. Other key codes keep it polling.
        if (myFeatures.GetKeyPressed)
        {
          bool bEnded;
          do
          {
            pResult = pcscWrapper.SCardControl(iCard, myFeatures.pGet_Key_Pressed, null, UIntPtr.Zero);
            if (pResult == null)
              break;

            bEnded = false;

            switch (pResult[0])
            {
              case 0x00:     // No key pressed
                break;

              case 0x0D:     // Enter pressed
                bEnded = true;
                break;
              case 0x1B:     // ESC pressed
                bEnded = true;
                break;

              case 0x40:     // Cancel pressed
              case 0x0E:      // right arrow
                bEnded = true;
                break;

              case 0x08:      // Backspace pressed
              case 0x2B:      // '+'
              case 0x09:      // Tab
              case 0x0A:      // Clear
              case 0x0B:      // Key confirm
              case 0x0C:      // set
                break;

            }

          } while (!bEnded);
        }

        // Only the finish reply determines the result; the start and polling replies are
        // overwritten.
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pModifyPinFinish, null, UIntPtr.Zero);
      }

      // A 2-byte reply is read as a status word, high byte first.
      if ((pResult != null) && (pResult.Length == 2))
      {
        int result = (pResult[0] << 8) + pResult[1];
        if (result != 0x9000)
        {
          return new CardResponse(0x20, (short)result, pResult, "Unknown Error !", "ChangePinPinPad");
        }

        return new CardResponse(0x20, (short)result, pResult, "ChangePinPinPad");
      }

      return new CardResponse(0x20, 0x0000, null, "Unknown Error !", "ChangePinPinPad");
    }

    /// <summary>
    /// Changes a PIN with CHANGE REFERENCE DATA (INS 0x24, P1 0x00), sending the old and new Format
    /// 2 PIN blocks back to back, 16 bytes in all. Both PINs are required.
    /// </summary>
    public override CardResponse ChangePin(byte bPWDID, byte[] bPWDOld, byte[] bPWDNew)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("ChangePin()");

      if (bPWDOld == null || bPWDNew == null)
        return new CardResponse(0x24, 0x0000, null, "Wrong Parameters !", "ChangePin");

      // Each PIN must be 4 to 8 ASCII digits, or createFormat2PinBlock throws before the
      // transaction begins.
      bPWDOld = createFormat2PinBlock(bPWDOld);
      bPWDNew = createFormat2PinBlock(bPWDNew);

      byte[] bInput = new byte[bPWDOld.Length + bPWDNew.Length];
      bPWDOld.CopyTo(bInput, 0);
      bPWDNew.CopyTo(bInput, bPWDOld.Length);

      byte bP1 = 0x00;
      if (bPWDOld == null) ++bP1;

      BeginTransaction();

      // For ID 0x81 the application is selected as in getPinStatus, and a failed select ends the
      // transaction before returning.
      if (bPWDID == 0x81)
      {
        if (myCardType == AppIDs.SMC_DKTIG || myCardType == AppIDs.SMC_Praxis || myCardType == AppIDs.SMC_Test || myCardType == AppIDs.SMC_ZahnPraxis)
        {
          CardResponse sresult = SelectApplicationbyAppID("D27600014607");
          if (!sresult.Success)
          {
            EndTransaction();
            return new CardResponse(0x24, sresult.SW, null, "Select Application failed", "resetpin");
          }
        }
        else
        {
          CardResponse sresult = SelectApplicationbyAppID(AppIDs.SigG);
          if (!sresult.Success)
          {
            EndTransaction();
            return new CardResponse(0x24, sresult.SW, null, "Select Application failed", "resetpin");
          }
        }
      }

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0x24, bP1, bPWDID, bInput);
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));

      EndTransaction();

      if (rapdu.is9000)
        return new CardResponse(0x24, rapdu.StatusWord, rapdu.Response, "ChangePin");
      else
        return new CardResponse(0x24, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "ChangePin");
    }

    /// <summary>
    /// Sends VERIFY with the PIN as a Format 2 block. It opens no transaction and selects nothing,
    /// so it applies to the current selection.
    /// </summary>
    public override CardResponse Login(byte bPWDID, byte[] bPWD)
    {
      if (!Connected)
        throw SmartCardException.NotConnected("Login()");

      libPCSC.APDU apdu = new libPCSC.APDU(0x00, 0x20, 0x00, bPWDID, this.createFormat2PinBlock(bPWD));
      libPCSC.RAPDU rapdu = new libPCSC.RAPDU(pcscWrapper.Transmit(iCard, apdu.COMMAND, dwProtocol));

      if (rapdu.is9000)
        return new CardResponse(0x20, rapdu.StatusWord, rapdu.Response, "Login");

      return new CardResponse(0x20, rapdu.StatusWord, rapdu.Response, "Unknown Error !", "Login");
    }

    /// <summary>
    /// Has the reader's PIN pad collect the PIN and send VERIFY to the card; it fails with status
    /// 6400 when the reader lacks PIN-pad verify support.
    /// </summary>
    public override CardResponse LoginPinPad(byte bPWDID, int iMinLen, int iMaxLen)
    {
      if (!SupportsVerifyPinPad)
        return new CardResponse(0x2c, 0x6400, null, "PinPad not supported !", "LoginPinPad");

      libPCSC.CCID_PIN_VERIFY_STRUCTURE pin_verify;

      pin_verify = new libPCSC.CCID_PIN_VERIFY_STRUCTURE();

      pin_verify.bTimeOut = 30;     // Wait 30 seconds
      pin_verify.bTimeOut2 = 5;
      pin_verify.bmFormatString = 0x89;      // BCD, left justified, pin position 9 in block
      pin_verify.bmPINBlockString = 0x47;    // 4 bit BCD, 7 byte block
      pin_verify.bmPINLengthFormat = 0x04;   // Bits 1-4 (bmFormatString lower nibble)
      pin_verify.wPINMaxExtraDigit = 0x0000; // pin length 
      pin_verify.bEntryValidationCondition = 0x07;   // Enter and cancel key allowed
      pin_verify.bNumberMessage = 0x00;   // one message TPDU
      pin_verify.wLangId = 0x0907;
      pin_verify.bMsgIndex = 0x00;    // 00h - enter PIN 
      pin_verify.bTeoPrologue = new byte[] { 0x00, 0x00, 0x00 };  // block TPDU
      pin_verify.ulDataLength = 4;    // command length 
      byte[] abData = { 0x00, 0x20, 0x00, bPWDID }; // verify command header

      pin_verify.abData = new byte[1];
      // Marshals the structure into its unmanaged byte layout.
      byte[] respond = getBytes(pin_verify);

      respond[6] = (byte)iMinLen;
      respond[5] = (byte)iMaxLen;

      // Copies all but the last byte of the layout, and places the 4-byte command header at the
      // end of that copy.
      byte[] fullCommand = new byte[respond.Length - 1];

      Array.Copy(respond, 0, fullCommand, 0, (respond.Length - 1));
      Array.Copy(abData, 0, fullCommand, (respond.Length - 1) - abData.Length, abData.Length);

      byte[] APDU = { 0x1E, 0x05, 0x89, 0x48, 0x24, 0x18, 0x06, 0x02, 0x01, 0x07, 0x09, 0x01, 0x00, 0x00, 0x00, 0x04, 0x00, 0x00, 0x00, 0x00, 0x20, 0x00, 0x00 };

      // Bytes 6 and 5 of the sent block take the minimum and maximum PIN lengths, truncated to one
      // byte each.
      APDU[6] = (byte)iMinLen;
      APDU[5] = (byte)iMaxLen;

      // Index 22 is the last byte of the block and receives the password reference.
      APDU[22] = bPWDID;

      byte[] pResult = null;
      // Prefers the direct verify feature. Otherwise it uses start, optional key polling, then
      // finish, and evaluates only the last reply.
      if (myFeatures.VerifyPinDirect)
      {
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pVerifyPinDirect, APDU, (UIntPtr)APDU.Length);
      }
      else if (myFeatures.VerifyPin)
      {
        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pVerifyPinStart, APDU, (UIntPtr)APDU.Length);

        if (myFeatures.GetKeyPressed)
        {
          bool bEnded;
          do
          {
            pResult = pcscWrapper.SCardControl(iCard, myFeatures.pGet_Key_Pressed, null, UIntPtr.Zero);
            if (pResult == null)
              break;

            bEnded = false;

            switch (pResult[0])
            {
              case 0x00:     // No key pressed
                break;

              case 0x0D:     // Enter pressed
                bEnded = true;
                break;
              case 0x1B:     // ESC pressed
                bEnded = true;
                break;

              case 0x40:     // Cancel pressed
              case 0x0E:      // right arrow
                bEnded = true;
                break;

              case 0x08:      // Backspace pressed
              case 0x2B:      // '+'
              case 0x09:      // Tab
              case 0x0A:      // Clear
              case 0x0B:      // Key confirm
              case 0x0C:      // set
                break;

            }

          } while (!bEnded);
        }

        pResult = pcscWrapper.SCardControl(iCard, myFeatures.pVerifyPinFinish, null, UIntPtr.Zero);
      }

      // Only an exact 2-byte reply is read as a status word; anything else returns status 0x0000.
      if ((pResult != null) && (pResult.Length == 2))
      {
        int result = (pResult[0] << 8) + pResult[1];
        if (result != 0x9000)
          return new CardResponse(0x20, (short)result, pResult, "Unknown Error !", "Login");

        return new CardResponse(0x20, (short)result, pResult, "Login");
      }

      return new CardResponse(0x20, 0x0000, null, "Unknown Error !", "Login");
    }

    /// <summary>
    /// Produces the raw bytes of the structure by marshalling it into unmanaged memory and copying
    /// them back out.
    /// </summary>
    private byte[] getBytes(libPCSC.CCID_PIN_VERIFY_STRUCTURE str)
    {
      // The array length is the marshalled size of the structure, not its managed size.
      int size = Marshal.SizeOf(str);
      byte[] arr = new byte[size];

      IntPtr ptr = Marshal.AllocHGlobal(size);
      Marshal.StructureToPtr(str, ptr, true);
      Marshal.Copy(ptr, arr, 0, size);
      // Frees the unmanaged buffer once its bytes are copied.
      Marshal.FreeHGlobal(ptr);
      return arr;
    }

    /// <summary>
    /// Encodes 4 to 8 ASCII digits as an 8-byte Format 2 PIN block: a control nibble 2, a length
    /// nibble, one nibble per digit, and 0xF padding. Any failure, including a non-digit character,
    /// is rethrown as a SmartCardException.
    /// </summary>
    private byte[] createFormat2PinBlock(byte[] pin)
    {
      try
      {
        byte[] bOutput = new byte[16];
        byte[] bResult = new byte[8];

        // Length is checked first, so a null pin fails here and is rethrown as a
        // SmartCardException.
        if (pin.Length < 4 || pin.Length > 8)
          throw new SmartCardException("CreateFormat2PinBlock", "Wrong Pin Length!");

        byte bFillByte = 0x0F;

        // The first two nibbles are the format 2 and the PIN length.
        bOutput[0] = 2;
        bOutput[1] = (byte)pin.Length;

        // Copy Pin digits
        for (int i = 0; i < pin.Length; i++)
        {
          // Each byte is read as an ASCII character and parsed as one decimal digit, so '5'
          // becomes nibble 5.
          char[] chBuff = System.Text.Encoding.ASCII.GetChars(pin, i, 1);
          if (chBuff.Length == 1)
            bOutput[i + 2] = Byte.Parse(chBuff[0].ToString());
        }

        // Pad the rest
        for (int i = 0; i < 16 - pin.Length - 2; i++)
        {
          // Fills the unused nibbles from the end; for 4 digits, nibbles 6 to 15 become 0x0F.
          bOutput[15 - i] = bFillByte;
        }

        for (int i = 0; i < 8; i++)
        {
          // Packs nibble pairs into bytes; for example, the PIN "1234" gives 24 12 34 FF FF FF FF
          // FF.
          bResult[i] = (byte)((bOutput[i * 2] << 4) | bOutput[i * 2 + 1]);
        }

        return bResult;
      }
      catch (System.Exception e)
      {
        // Only the message is kept from the caught exception.
        throw new SmartCardException("CreateFormat2PinBlock", e.Message);
      }
    }
  }
}
