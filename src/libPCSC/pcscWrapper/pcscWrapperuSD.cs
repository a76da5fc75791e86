/*
 * Emulates a PC/SC smart-card reader on top of a removable FAT or FAT32 volume labelled SD_TCOS
 * whose root holds a data file and a status file. Many interface calls first run updateCard or
 * locateCard, which store the found drive in myDrive; DataFile and StatusFile build their paths
 * from it. Transmit writes a length-prefixed command block to the data file, polls the status file
 * through cardResponse until its first byte reports completion, then reads the reply back from the
 * data file. Context and card handles are fixed static numbers. ReleaseContext sets a flag that
 * ends the polling loops in watchReaders.
 */
namespace libPCSC.pcscWrapper
{
    using System;
    using System.IO;
    using System.Threading;

    public class pcscWrapperuSD : IpcscWrapper
    {
        /// <summary>
        /// Fixed context handle returned by both EstablishContext overloads; ListReaders,
        /// getReaderState and Connect accept only this value.
        /// </summary>
        private static nuint myContextHandle = 1;

        /// <summary>
        /// Fixed card handle returned by a successful Connect; only Disconnect compares against it.
        /// </summary>
        private static nuint myCardHandle = 2;

        private static string fdata = "_tcos01.dat";

        private static string fstatus = "_tcos00.dat";

        /// <summary>
        /// Every block written is padded to this size and every read fetches this many bytes,
        /// matching the fixed transfer sizes that unbuffered file I/O expects.
        /// </summary>
        private static int BLOCK_SIZE = 512;

        /// <summary>
        /// FileOptions has no named member for this Windows flag, so the raw value is cast; it
        /// bypasses the system file cache so each read sees what the card itself wrote.
        /// </summary>
        private const FileOptions FILE_FLAG_NO_BUFFERING = (FileOptions)0x20000000;

        private microSdConfiguration myConfig;

        private pcscLogging myLogger;

        private DriveInfo myDrive;

        /// <summary>
        /// Cleared by EstablishContext(Scope) and set by ReleaseContext; the loops in watchReaders
        /// check it every 100 ms.
        /// </summary>
        private bool bCancelling;

        /// <summary>
        /// Assigned only in Init, from the result of the first drive search.
        /// </summary>
        public bool bCardV1Present;

        /// <summary>
        /// Serializes only locateCard, so concurrent searches do not overwrite myDrive halfway
        /// through.
        /// </summary>
        private object thisLock = new object();
        public pcscWrapperuSD()
        {
            myLogger = new pcscLogging();
            myConfig = new microSdConfiguration("V1");
        }
        /// <summary>
        /// Reports protocol T1 for every call, with no card or drive check.
        /// </summary>
        public nuint GetProtocol()
        {
            return SCARD_PROTOCOL.T1;
        }
        public pcscWrapperuSD(microSdConfiguration tc)
        {
            myLogger = new pcscLogging();
            myConfig = tc;
        }

        public bool IsRemotingClass
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Drive root plus file name, e.g. a drive named "E:\" gives "E:\_tcos01.dat"; an empty
        /// string while no drive has been located.
        /// </summary>
        private string DataFile
        {
            get
            {
                if (myDrive != null)
                {
                    return myDrive.Name + fdata;
                }
                else
                {
                    return "";
                }
            }
        }

        private string StatusFile
        {
            get
            {
                if (myDrive != null)
                {
                    return myDrive.Name + fstatus;
                }
                else
                {
                    return "";
                }
            }
        }
        public void ReaderPoll(nuint hCard)
        {
        }

        /// <summary>
        /// Returns true only when both files are listed in the drive root and each can be opened
        /// for writing; every stream opened here is closed again, so this is a presence and
        /// write-access probe. Exceptions from GetFiles or OpenWrite are not caught here and reach
        /// the caller.
        /// </summary>
        private bool containsFiles(DriveInfo d)
        {
            string[] Files = Directory.GetFiles(d.Name);
            foreach (string file in Files)
            {
                if (file.Contains(d.Name + fdata))
                {
                    myLogger.Log("Data file found !", LogLevel.Debug);
                    FileStream fs = File.OpenWrite(d.Name + fdata);
                    if (fs != null)
                    {
                        myLogger.Log("Data file open write succesful!", LogLevel.Debug);
                        foreach (string file1 in Files)
                        {
                            if (file1.Contains(d.Name + fstatus))
                            {
                                myLogger.Log("Status file found !", LogLevel.Debug);
                                FileStream fs1 = File.OpenWrite(d.Name + fstatus);
                                if (fs1 != null)
                                {
                                    myLogger.Log("Status file open write succesful!", LogLevel.Debug);
                                    fs1.Close();
                                    fs.Close();
                                    return true;
                                }
                            }
                        }
                        fs.Close();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears myDrive first, so a failed search leaves no stale drive behind; the first
        /// matching drive ends the scan.
        /// </summary>
        private bool locateCard()
        {
            lock (thisLock)
            {
                myDrive = null;
                DriveInfo[] myDrives = DriveInfo.GetDrives();
                foreach (DriveInfo dr in myDrives)
                {
                    try
                    {
                        if (dr.DriveType == DriveType.Removable)
                        {
                            // Format and label are compared after ToUpper, so "fat32" and
                            // "sd_tcos" also match.
                            if ((dr.DriveFormat.ToUpper() == "FAT32") || (dr.DriveFormat.ToUpper() == "FAT"))
                            {
                                if (dr.VolumeLabel.ToUpper() == "SD_TCOS")
                                {
                                    myLogger.Log("Removable SD_TCOS found!", LogLevel.Debug);
                                    if (containsFiles(dr))
                                    {
                                        myLogger.Log("Containing files success!", LogLevel.Debug);
                                        myDrive = dr;
                                        return true;
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                myLogger.Log("No compatible drive found!", LogLevel.Debug);
                return false;
            }
        }

        /// <summary>
        /// Rejects null data or a length outside 1..512 with SCARD_E_INVALID_HANDLE and leaves the
        /// file untouched. Otherwise the data is copied into a zero-filled 512-byte buffer, so a
        /// 4-byte input is written as 4 bytes followed by 508 zeros. FileMode.Open requires the
        /// file to exist, and stream exceptions propagate to the caller.
        /// </summary>
        private nuint writeBlock(string sFile, byte[] bData)
        {
            byte[] bTemp = new byte[BLOCK_SIZE];
            nuint Ret = Result.Ok;
            if (bData == null)
            {
                myLogger.Log("Write block failed: No data", LogLevel.Debug);
                Ret = WinErrors.SCARD_E_INVALID_HANDLE;
            }
            else if ((bData.Length < 1) || (bData.Length > BLOCK_SIZE))
            {
                myLogger.Log("Write block failed: data öen invalid", LogLevel.Debug);
                Ret = WinErrors.SCARD_E_INVALID_HANDLE;
            }
            else
            {
                // ignore any cached data!
                myLogger.Log("Now i'm writing", LogLevel.Debug);
                Array.Copy(bData, bTemp, bData.Length);
                FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Write, FileShare.Write, BLOCK_SIZE, FileOptions.WriteThrough | FILE_FLAG_NO_BUFFERING);
                fs.Write(bTemp, 0, bTemp.Length);
                fs.Flush();
                fs.Close();
            }
            return Ret;
        }

        /// <summary>
        /// Opens the file unbuffered and reads one 512-byte block into a 1024-byte array, so the
        /// upper half of the returned array stays zero. Any exception is logged and turns into a
        /// null result.
        /// </summary>
        private byte[] readBlock(string sFile)
        {
            try
            {
                FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.Read, BLOCK_SIZE, FileOptions.WriteThrough | FILE_FLAG_NO_BUFFERING);
                myLogger.Log("Now i'm reading", LogLevel.Debug);
                if (fs != null)
                {
                    myLogger.Log("Can read: " + fs.CanRead.ToString(), LogLevel.Debug);
                }
                byte[] tmpArr = new byte[1024];
                fs.Read(tmpArr, 0, BLOCK_SIZE);
                myLogger.Log("Position: " + fs.Position, LogLevel.Debug);
                fs.Close();
                return tmpArr;
            }
            catch (Exception e)
            {
                myLogger.Log("Read block failed: " + e.Message, LogLevel.Error);
            }
            return null;
        }
        /// <summary>
        /// Returns the given context unchanged and ignores the card handle.
        /// </summary>
        public nuint IsValidContext(nuint hContext, nuint hCard)
        {
            return hContext;
        }

        /// <summary>
        /// Status byte 0 decides the outcome: 1 means still busy, so polling continues; 2 means the
        /// reply is ready; any other value, or a failed read, ends with SCARD_F_INTERNAL_ERROR. The
        /// sleep comes before each read, so with StatusRetries 10 and StatusSleepingTime 50 the
        /// wait lasts at least 500 ms before giving up; with zero retries it fails at once.
        /// </summary>
        private nuint cardResponse()
        {
            for (int i = 0; i < myConfig.StatusRetries; i++)
            {
                myLogger.Log("Step " + i, LogLevel.Debug);
                Thread.Sleep(myConfig.StatusSleepingTime);

                byte[] bStatusBlock = readBlock(StatusFile);
                if (bStatusBlock == null)
                {
                    myLogger.Log("cardresponse failed: read block no result", LogLevel.Debug);
                    return WinErrors.SCARD_F_INTERNAL_ERROR;
                }
                myLogger.Log("bTemp.len:" + bStatusBlock.Length + ", bTemp[0]: " + bStatusBlock[0] + ", bTemp[1]: " + bStatusBlock[1], LogLevel.Debug);
                switch (bStatusBlock[0])
                {
                    case 1:
                        continue;
                    case 2:
                        return Result.Ok;
                    default:
                        return WinErrors.SCARD_F_INTERNAL_ERROR;
                }
            }
            myLogger.Log("cardresponse failed", LogLevel.Debug);
            return WinErrors.SCARD_F_INTERNAL_ERROR;
        }
        /// <summary>
        /// A drive already known is rechecked first; if its files or the drive itself are gone, a
        /// full search of all drives follows.
        /// </summary>
        private bool updateCard()
        {
            if (myDrive == null)
            {
                return locateCard();
            }
            else
            {
                try
                {
                    // containsFiles can throw once the drive has been removed; the exception is
                    // swallowed so the full search below still runs.
                    if (containsFiles(myDrive))
                        return true;
                }
                catch (Exception)
                {
                }
                return locateCard();
            }
        }
        #region ### interface functions ###

        /// <summary>
        /// Replaces the configuration and runs one drive search right away.
        /// </summary>
        public void Init(microSdConfiguration tc)
        {
            myConfig = tc;
            bCardV1Present = locateCard();
        }
        public nuint EstablishContext()
        {
            return myContextHandle;
        }
        public nuint EstablishContext(nuint Scope)
        {
            // Only this overload resets the cancellation flag, so watchReaders can block again
            // after an earlier ReleaseContext.
            bCancelling = false;
            return myContextHandle;
        }
        public nuint ReleaseContext(nuint hContext)
        {
            bCancelling = true;
            return Result.Ok;
        }
        /// <summary>
        /// The single reader name comes from the configuration and is listed only for the fixed
        /// context; any other context gets null, which also makes ReaderExists return false.
        /// </summary>
        public string[] ListReaders(UIntPtr hContext)
        {
            if (hContext == myContextHandle)
            {
                string[] ret = new string[1];
                ret[0] = myConfig.MyName;
                return ret;
            }
            else
            {
                return null;
            }
        }
        public bool ReaderExists(nuint hContext, string ReaderName)
        {

            myLogger.LogSep("Entering ...", LogLevel.Debug);
            myLogger.LogAsHex("Context : ", hContext, LogLevel.Debug);
            myLogger.Log("Reader: " + ReaderName, LogLevel.Debug);

            string[] sReaders = ListReaders(hContext);
            bool bRes = false;
            if (sReaders != null)
            {
                foreach (string ReaderNm in sReaders)
                {
                    // Exact, case-sensitive match against the configured name.
                    if (ReaderNm.Equals(ReaderName))
                    {
                        bRes = true;
                        break;
                    }
                }
            }
            myLogger.Log("Reader Found: ", bRes.ToString(), LogLevel.Debug);
            return bRes;
        }
        /// <summary>
        /// A full drive check on each call; true means no usable SD_TCOS drive was found.
        /// </summary>
        public bool ReaderEmpty(nuint hContext, string sReader)
        {
            return !updateCard();
        }

        public bool ReaderValidCard(nuint hContext, string sReader)
        {
            return updateCard();
        }
        /// <summary>
        /// Blocks until the card state changes or the context is released, and ignores hContext.
        /// With a card present at entry it checks every 100 ms whether either file has vanished and
        /// reports PRESENT to EMPTY. Without one, it searches drives every 100 ms and reports EMPTY
        /// to PRESENT. A cancellation returns null, at once if the flag is already set.
        /// </summary>
        public readerChange[] watchReaders(nuint hContext)
        {
            readerChange[] result = new readerChange[1];
            result[0] = new readerChange();
            result[0].Reader = myConfig.MyName;
            result[0].OldState = (uint)Status.SCARD_STATE.PRESENT;
            result[0].NewState = (uint)Status.SCARD_STATE.EMPTY;
            if (updateCard())
            {
                while (!bCancelling)
                {
                    // Only file existence is checked here, not write access as in containsFiles.
                    if (!File.Exists(DataFile) || !File.Exists(StatusFile))
                    {
                        result[0].OldState = (uint)Status.SCARD_STATE.PRESENT;
                        result[0].NewState = (uint)Status.SCARD_STATE.EMPTY;
                        return result;
                    }
                    Thread.Sleep(100);
                }
            }
            else
                while (!bCancelling)
                {
                    if (locateCard())
                    {
                        result[0].OldState = (uint)Status.SCARD_STATE.EMPTY;
                        result[0].NewState = (uint)Status.SCARD_STATE.PRESENT;
                        return result;
                    }
                    Thread.Sleep(100);
                }
            return null;
        }
        public object getReaderState(UIntPtr hContext, string sReader)
        {
            // Builds READERSTATE64 under 64-bit Mono and READERSTATE32 otherwise; a wrong context
            // or reader name yields the struct with default fields.
            if (HelperClass.IsRunningOnMono() && HelperClass.Is64BitRuntime())
            {
                READERSTATE64 ret = new READERSTATE64();
                if ((hContext == myContextHandle) && (sReader == myConfig.MyName))
                {
                    // Current and event state get the same value, so callers see no pending
                    // change.
                    ret.dwCurrentState = ret.dwEventState = (uint)(updateCard() ? Status.SCARD_STATE.PRESENT : Status.SCARD_STATE.EMPTY);
                    ret.szReader = myConfig.MyName;
                    ret.rgbAtr = myConfig.MyATR;
                    ret.cbAtr = (uint)ret.rgbAtr.Length;
                }
                return ret;
            }

            else
            {
                READERSTATE32 ret = new READERSTATE32();
                if ((hContext == myContextHandle) && (sReader == myConfig.MyName))
                {
                    uint Stat = (uint)(updateCard() ? Status.SCARD_STATE.PRESENT : Status.SCARD_STATE.EMPTY);
                    ret.dwEventState = Stat;
                    ret.dwCurrentState = Stat;
                    ret.szReader = myConfig.MyName;
                    ret.rgbAtr = myConfig.MyATR;
                    ret.cbAtr = (uint)ret.rgbAtr.Length;
                }
                return ret;
            }
        }
        /// <summary>
        /// On success, writes a block with byte 3 set to 1 and all other bytes zero to the status
        /// file, then hands out the fixed card handle.
        /// </summary>
        public nuint Connect(UIntPtr hContext, string sReader)
        {

            if ((hContext == myContextHandle) && (sReader == myConfig.MyName))
            {
                if (updateCard())
                {
                    byte[] data = new byte[4];
                    data[3] = 1;
                    writeBlock(StatusFile, data);
                    return myCardHandle;
                }
                else
                {
                    return WinErrors.SCARD_E_NO_SMARTCARD;
                }
            }
            else
            {
                return WinErrors.SCARD_E_UNKNOWN_READER;
            }
        }

        /// <summary>
        /// Share mode is ignored and dwProtocol is left as passed in.
        /// </summary>
        public nuint Connect(nuint hContext, string sReader, nuint dwShareMode, ref nuint dwProtocol)
        {
            return Connect(hContext, sReader);

        }
        /// <summary>
        /// Only validates the handle; no file access and no drive check.
        /// </summary>
        public nuint Disconnect(UIntPtr hCard, nuint dwDisposition)
        {
            if (hCard == myCardHandle)
            {
                return Result.Ok;
            }
            else
            {
                return WinErrors.SCARD_E_UNKNOWN_CARD;
            }
        }
        /// <summary>
        /// Transactions are no-ops that always succeed.
        /// </summary>
        public nuint BeginTransAction(nuint hCard)
        {
            return Result.Ok;
        }
        public nuint EndTransAction(nuint hCard, nuint dwDisposition)
        {
            return Result.Ok;
        }
        /// <summary>
        /// hCard and dwProtocol are not used; the drive is checked afresh on every call.
        /// </summary>
        public byte[] Transmit(nuint hCard, byte[] Command, nuint dwProtocol)
        {
            myLogger.LogSep("Entering ...", LogLevel.Debug);
            myLogger.LogAsHex("CardHandle : ", hCard, LogLevel.Debug);
            myLogger.Log("Data : ", Command, LogLevel.Debug);
            myLogger.LogAPDU(Command, true);
            byte[] response = null;
            if (!updateCard())
            {
                return null;
            }
            // validity check
            if ((Command.Length > BLOCK_SIZE - 2)
                || (Command.Length < 1))
            {
                return null;
            }
            // preapre block for writing
            byte[] tmp = new byte[BLOCK_SIZE];
            // The big-endian length prefix counts itself, so a 5-byte command gives 7: tmp[0] =
            // 0x00, tmp[1] = 0x07, and the command occupies offsets 2 to 6. The check above limits
            // commands to 1..510 bytes so prefix and data fit one block.
            tmp[0] = HelperClass.HiByte(Command.Length + 2);
            tmp[1] = HelperClass.LoByte(Command.Length + 2);
            Array.Copy(Command, 0, tmp, 2, Command.Length);

            // Write
            nuint Ret = WinErrors.SCARD_F_COMM_ERROR;
            myLogger.Log("Transmit[0] -> write", LogLevel.Debug);
            if (writeBlock(DataFile, tmp) == Result.Ok)
            {
                // Wait for response
                myLogger.Log("Transmit[1] -> response", LogLevel.Debug);
                // Reached only when the write succeeded; otherwise Ret stays SCARD_F_COMM_ERROR
                // and the read is skipped.
                Ret = cardResponse();
            }
            // Read
            if (Ret == Result.Ok)
            {
                myLogger.Log("Transmit[2] -> read", LogLevel.Debug);
                byte[] tmpResponse = readBlock(DataFile);
                if (tmpResponse == null)
                {
                    return null;
                }
                // Reads the same prefix back and removes its 2 bytes: 0x00, 0x04 gives a 2-byte
                // reply taken from offsets 2 and 3. A result below 2 or above 510 returns null.
                int responseLength = (tmpResponse[0] << 8) + tmpResponse[1] - 2;
                // validity check (1)
                if ((responseLength < 2)
                    || (responseLength > BLOCK_SIZE - 2))
                {
                    return null;
                }
                response = new byte[responseLength];
                Array.Copy(tmpResponse, 2, response, 0, response.Length);
            }
            // After a failed write or status poll, response is still null, and null is returned
            // once Ret has been logged.
            myLogger.LogAPDU(response, false);
            myLogger.LogResult(ReturnValues.UIntRet(Ret));

            return response;
        }
        /// <summary>
        /// No terminal features are provided.
        /// </summary>
        public TerminalFeatures getTerminalFeatures(nuint hCard)
        {
            return null;
        }
        /// <summary>
        /// Control codes are not supported; null is returned for any input.
        /// </summary>
        public byte[] SCardControl(nuint hCard, nuint CTLCODE, byte[] Command, nuint CommandLength)
        {
            return null;
        }

        #endregion
    }
}
