using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace libPCSC.pcscWrapper
{
    /// <summary>
    /// The local PC/SC service: winscard.dll on Windows, libpcsclite.so.1 elsewhere. Windows
    /// declares DWORD and LONG 32 bits wide, pcsc-lite as C longs, as wide as a pointer (so
    /// READERSTATE64 on 64-bit); handles are pointer-sized on both, so each library has its own
    /// declarations and this class picks them at run time.
    /// </summary>
    public class pcscWrapperLocal : IpcscWrapper
    {
        private const string PnPNotification = @"\\?PnP?\Notification";

        /// <summary>
        /// The reader and card state bits that make a change worth reporting.
        /// </summary>
        private const uint STATE_MASK = (uint)(Status.SCARD_STATE.UNKNOWN | Status.SCARD_STATE.EMPTY | Status.SCARD_STATE.PRESENT);

        private static readonly bool bWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        private nuint myProtocol = (nuint)(uint)Protocols.SCARD_PROTOCOL_T1;

        /// <summary>
        /// Contexts already released. pcsc-lite holds a context's lock during a wait, so a cancel
        /// that comes before the wait begins would leave both the wait and the release hanging;
        /// watchReaders therefore waits a second at a time and looks here in between. A context
        /// is released only once: two threads releasing the same context at once (as the reader
        /// watcher and StopThread do) would hang in pcsc-lite.
        /// </summary>
        private static readonly HashSet<nuint> releasedContexts = new HashSet<nuint>();

        #region native declarations
        [StructLayout(LayoutKind.Sequential)]
        private struct IO_REQUEST_WIN
        {
            public uint dwProtocol;
            public uint cbPciLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct IO_REQUEST_LITE
        {
            public nuint dwProtocol;
            public nuint cbPciLength;
        }

        private static class WinSCard
        {
            private const string DLL = "winscard.dll";
            [DllImport(DLL)] public static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out nuint phContext);
            [DllImport(DLL)] public static extern int SCardReleaseContext(nuint hContext);
            [DllImport(DLL)] public static extern int SCardIsValidContext(nuint hContext);
            [DllImport(DLL)] public static extern int SCardCancel(nuint hContext);
            [DllImport(DLL, EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)] public static extern int SCardListReaders(nuint hContext, string mszGroups, byte[] mszReaders, ref uint pcchReaders);
            [DllImport(DLL, EntryPoint = "SCardGetStatusChangeA", CharSet = CharSet.Ansi)] public static extern int SCardGetStatusChange(nuint hContext, uint dwTimeout, [In, Out] READERSTATE32[] rgReaderStates, uint cReaders);
            [DllImport(DLL, EntryPoint = "SCardConnectA", CharSet = CharSet.Ansi)] public static extern int SCardConnect(nuint hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, out nuint phCard, out uint pdwActiveProtocol);
            [DllImport(DLL)] public static extern int SCardDisconnect(nuint hCard, uint dwDisposition);
            [DllImport(DLL)] public static extern int SCardBeginTransaction(nuint hCard);
            [DllImport(DLL)] public static extern int SCardEndTransaction(nuint hCard, uint dwDisposition);
            [DllImport(DLL)] public static extern int SCardTransmit(nuint hCard, ref IO_REQUEST_WIN pioSendPci, byte[] pbSendBuffer, uint cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref uint pcbRecvLength);
            [DllImport(DLL)] public static extern int SCardControl(nuint hCard, uint dwControlCode, byte[] lpInBuffer, uint cbInBufferSize, byte[] lpOutBuffer, uint cbOutBufferSize, out uint lpBytesReturned);
        }

        private static class PCSCLite
        {
            private const string DLL = "libpcsclite.so.1";
            [DllImport(DLL)] public static extern nint SCardEstablishContext(nuint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out nuint phContext);
            [DllImport(DLL)] public static extern nint SCardReleaseContext(nuint hContext);
            [DllImport(DLL)] public static extern nint SCardIsValidContext(nuint hContext);
            [DllImport(DLL)] public static extern nint SCardCancel(nuint hContext);
            [DllImport(DLL)] public static extern nint SCardListReaders(nuint hContext, string mszGroups, byte[] mszReaders, ref nuint pcchReaders);
            [DllImport(DLL)] public static extern nint SCardGetStatusChange(nuint hContext, nuint dwTimeout, [In, Out] READERSTATE64[] rgReaderStates, nuint cReaders);
            [DllImport(DLL)] public static extern nint SCardGetStatusChange(nuint hContext, nuint dwTimeout, [In, Out] READERSTATE32[] rgReaderStates, nuint cReaders);
            [DllImport(DLL)] public static extern nint SCardConnect(nuint hContext, string szReader, nuint dwShareMode, nuint dwPreferredProtocols, out nuint phCard, out nuint pdwActiveProtocol);
            [DllImport(DLL)] public static extern nint SCardDisconnect(nuint hCard, nuint dwDisposition);
            [DllImport(DLL)] public static extern nint SCardBeginTransaction(nuint hCard);
            [DllImport(DLL)] public static extern nint SCardEndTransaction(nuint hCard, nuint dwDisposition);
            [DllImport(DLL)] public static extern nint SCardTransmit(nuint hCard, ref IO_REQUEST_LITE pioSendPci, byte[] pbSendBuffer, nuint cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref nuint pcbRecvLength);
            [DllImport(DLL)] public static extern nint SCardControl(nuint hCard, nuint dwControlCode, byte[] pbSendBuffer, nuint cbSendLength, byte[] pbRecvBuffer, nuint cbRecvLength, out nuint lpBytesReturned);
        }

        /// <summary>
        /// Return codes are handed on as unsigned 32-bit values, so they equal the WinErrors and
        /// PCSC_RETURN values on every platform.
        /// </summary>
        private static nuint rc(long lResult)
        {
            return (nuint)(uint)lResult;
        }

        private static void check(nuint result, string sFunction)
        {
            if (result != Result.Ok)
                throw new pcscException(sFunction + ": " + HelperClass.GetAttrDesc((PCSC_RETURN)(uint)result));
        }
        #endregion

        public bool IsRemotingClass
        {
            get { return false; }
        }

        public nuint EstablishContext()
        {
            return EstablishContext((nuint)(uint)SCARD_CardScope.SCARD_SCOPE_USER);
        }

        /// <summary>
        /// Gives the new context, or Globals.SCARD_INVALID_HANDLE if the service is not running.
        /// </summary>
        public nuint EstablishContext(nuint Scope)
        {
            nuint hContext;
            nuint result = bWindows ? rc(WinSCard.SCardEstablishContext((uint)Scope, IntPtr.Zero, IntPtr.Zero, out hContext))
                                    : rc(PCSCLite.SCardEstablishContext(Scope, IntPtr.Zero, IntPtr.Zero, out hContext));
            if (result != Result.Ok)
                return Globals.SCARD_INVALID_HANDLE;
            lock (releasedContexts)
                releasedContexts.Remove(hContext);
            return hContext;
        }

        /// <summary>
        /// Cancels a watchReaders blocked on this context first, so it returns null.
        /// </summary>
        public nuint ReleaseContext(nuint hContext)
        {
            lock (releasedContexts)
            {
                if (!releasedContexts.Add(hContext))
                    return WinErrors.SCARD_E_INVALID_HANDLE;
            }
            if (bWindows)
            {
                WinSCard.SCardCancel(hContext);
                return rc(WinSCard.SCardReleaseContext(hContext));
            }
            PCSCLite.SCardCancel(hContext);
            return rc(PCSCLite.SCardReleaseContext(hContext));
        }

        public nuint IsValidContext(nuint hContext, nuint hCard)
        {
            return bWindows ? rc(WinSCard.SCardIsValidContext(hContext)) : rc(PCSCLite.SCardIsValidContext(hContext));
        }

        /// <summary>
        /// Gives null when no reader is attached; other failures throw a pcscException.
        /// </summary>
        public string[] ListReaders(nuint hContext)
        {
            byte[] bReaders = null;
            nuint result = Result.Ok;
            for (int i = 0; i < 2; i++)
            {
                if (bWindows)
                {
                    uint cch = (bReaders == null) ? 0 : (uint)bReaders.Length;
                    result = rc(WinSCard.SCardListReaders(hContext, null, bReaders, ref cch));
                    if (bReaders == null && result == Result.Ok) bReaders = new byte[cch];
                }
                else
                {
                    nuint cch = (bReaders == null) ? 0 : (nuint)bReaders.Length;
                    result = rc(PCSCLite.SCardListReaders(hContext, null, bReaders, ref cch));
                    if (bReaders == null && result == Result.Ok) bReaders = new byte[(int)cch];
                }
                if (result == (nuint)(uint)PCSC_RETURN.SCARD_E_NO_READERS_AVAILABLE)
                    return null;
                check(result, "SCardListReaders");
            }
            // The names come as one multi-string: each ends with a zero byte, and so does the list.
            List<string> readers = new List<string>();
            foreach (string s in Encoding.UTF8.GetString(bReaders).Split('\0'))
            {
                if (s.Length > 0)
                    readers.Add(s);
            }
            return readers.ToArray();
        }

        public bool ReaderExists(nuint hContext, string ReaderName)
        {
            string[] sReaders = ListReaders(hContext);
            return sReaders != null && Array.IndexOf(sReaders, ReaderName) >= 0;
        }

        public bool ReaderEmpty(nuint hContext, string sReader)
        {
            return (readerState(hContext, sReader) & (uint)Status.SCARD_STATE.EMPTY) != 0;
        }

        /// <summary>
        /// True when a card is in the reader and answered with an ATR (it is not mute).
        /// </summary>
        public bool ReaderValidCard(nuint hContext, string sReader)
        {
            uint state = readerState(hContext, sReader);
            return (state & (uint)Status.SCARD_STATE.PRESENT) != 0 && (state & (uint)Status.SCARD_STATE.MUTE) == 0;
        }

        private uint readerState(nuint hContext, string sReader)
        {
            uint[] states = new uint[1];
            byte[][] atrs = new byte[1][];
            check(getStatusChange(hContext, 0, new string[] { sReader }, states, atrs), "SCardGetStatusChange");
            return states[0];
        }

        /// <summary>
        /// One SCardGetStatusChange call: States go in as the states known to the caller and come
        /// back as the readers' states now; ATRs receive each reader's ATR.
        /// </summary>
        private nuint getStatusChange(nuint hContext, uint dwTimeout, string[] sReaders, uint[] States, byte[][] ATRs)
        {
            nuint result;
            if (!bWindows && HelperClass.Is64BitRuntime())
            {
                READERSTATE64[] rs = new READERSTATE64[sReaders.Length];
                for (int i = 0; i < rs.Length; i++)
                {
                    rs[i].szReader = sReaders[i];
                    rs[i].dwCurrentState = States[i];
                    rs[i].rgbAtr = new byte[36];
                }
                result = rc(PCSCLite.SCardGetStatusChange(hContext, dwTimeout, rs, (nuint)rs.Length));
                for (int i = 0; i < rs.Length; i++)
                {
                    States[i] = (uint)rs[i].dwEventState;
                    ATRs[i] = new byte[Math.Min((int)rs[i].cbAtr, 36)];
                    Array.Copy(rs[i].rgbAtr, ATRs[i], ATRs[i].Length);
                }
            }
            else
            {
                READERSTATE32[] rs = new READERSTATE32[sReaders.Length];
                for (int i = 0; i < rs.Length; i++)
                {
                    rs[i].szReader = sReaders[i];
                    rs[i].dwCurrentState = States[i];
                    rs[i].rgbAtr = new byte[36];
                }
                result = bWindows ? rc(WinSCard.SCardGetStatusChange(hContext, dwTimeout, rs, (uint)rs.Length))
                                  : rc(PCSCLite.SCardGetStatusChange(hContext, dwTimeout, rs, (nuint)rs.Length));
                for (int i = 0; i < rs.Length; i++)
                {
                    States[i] = rs[i].dwEventState;
                    ATRs[i] = new byte[Math.Min((int)rs[i].cbAtr, 36)];
                    Array.Copy(rs[i].rgbAtr, ATRs[i], ATRs[i].Length);
                }
            }
            return result;
        }

        /// <summary>
        /// The reader's state and ATR as the native layout holds them: READERSTATE64 with
        /// pcsc-lite on 64-bit, READERSTATE32 otherwise. Throws a pcscException for an unknown
        /// reader.
        /// </summary>
        public object getReaderState(nuint hContext, string sReader)
        {
            uint[] states = new uint[1];
            byte[][] atrs = new byte[1][];
            check(getStatusChange(hContext, 0, new string[] { sReader }, states, atrs), "SCardGetStatusChange");
            byte[] rgbAtr = new byte[36];
            Array.Copy(atrs[0], rgbAtr, atrs[0].Length);
            if (!bWindows && HelperClass.Is64BitRuntime())
                return new READERSTATE64() { szReader = sReader, dwCurrentState = states[0], dwEventState = states[0], cbAtr = (ulong)atrs[0].Length, rgbAtr = rgbAtr };
            return new READERSTATE32() { szReader = sReader, dwCurrentState = states[0], dwEventState = states[0], cbAtr = (uint)atrs[0].Length, rgbAtr = rgbAtr };
        }

        /// <summary>
        /// Blocks until a card is inserted or removed, or a reader comes or goes, and reports the
        /// readers concerned against the states they had when the call began. Returns null when
        /// ReleaseContext cancels the wait or the service fails.
        /// </summary>
        public readerChange[] watchReaders(nuint hContext)
        {
            List<string> sReaders = new List<string>();
            uint[] oldStates = null;
            byte[][] atrs = null;
            while (true)
            {
                if (oldStates == null)
                {
                    // Snapshot of all readers, plus the pseudo reader that signals readers coming
                    // and going.
                    try
                    {
                        sReaders = new List<string>(ListReaders(hContext) ?? new string[0]);
                    }
                    catch (pcscException)
                    {
                        return null;
                    }
                    sReaders.Add(PnPNotification);
                    oldStates = new uint[sReaders.Count];
                    atrs = new byte[sReaders.Count][];
                    if (getStatusChange(hContext, 0, sReaders.ToArray(), oldStates, atrs) != Result.Ok)
                        return null;
                }
                lock (releasedContexts)
                    if (releasedContexts.Contains(hContext))
                        return null;
                uint[] newStates = (uint[])oldStates.Clone();
                nuint result = getStatusChange(hContext, 1000, sReaders.ToArray(), newStates, atrs);
                if (result == (nuint)(uint)PCSC_RETURN.SCARD_E_TIMEOUT)
                    continue;
                if (result != Result.Ok)
                    return null;

                List<readerChange> changes = new List<readerChange>();
                for (int i = 0; i < sReaders.Count - 1; i++)
                {
                    if ((oldStates[i] & STATE_MASK) != (newStates[i] & STATE_MASK))
                        changes.Add(new readerChange() { Reader = sReaders[i], OldState = oldStates[i], NewState = newStates[i], ATR = atrs[i] });
                }
                int iPnP = sReaders.Count - 1;
                if ((newStates[iPnP] & (uint)Status.SCARD_STATE.CHANGED) != 0)
                {
                    // A reader came: it is reported with the state it has now.
                    string[] sNow = null;
                    try { sNow = ListReaders(hContext); } catch (pcscException) { }
                    foreach (string s in sNow ?? new string[0])
                    {
                        if (!sReaders.Contains(s))
                        {
                            uint[] state = new uint[1];
                            byte[][] atr = new byte[1][];
                            getStatusChange(hContext, 0, new string[] { s }, state, atr);
                            changes.Add(new readerChange() { Reader = s, OldState = (uint)Status.SCARD_STATE.UNKNOWN, NewState = state[0], ATR = atr[0] });
                        }
                    }
                }
                if (changes.Count > 0)
                    return changes.ToArray();
                if ((newStates[iPnP] & (uint)Status.SCARD_STATE.CHANGED) != 0)
                    oldStates = null;
                else
                    oldStates = newStates;
            }
        }

        public nuint Connect(nuint hContext, string sReader)
        {
            nuint dwProtocol = (nuint)(uint)Protocols.SCARD_PROTOCOL_Tx;
            return Connect(hContext, sReader, (nuint)(uint)SCARD_ShareMode.SCARD_SHARE_SHARED, ref dwProtocol);
        }

        /// <summary>
        /// Gives the card handle, or the PC/SC error code when the connection failed.
        /// </summary>
        public nuint Connect(nuint hContext, string sReader, nuint dwShareMode, ref nuint dwProtocol)
        {
            nuint hCard;
            nuint result;
            if (bWindows)
            {
                uint dwActive;
                result = rc(WinSCard.SCardConnect(hContext, sReader, (uint)dwShareMode, (uint)dwProtocol, out hCard, out dwActive));
                dwProtocol = dwActive;
            }
            else
            {
                nuint dwActive;
                result = rc(PCSCLite.SCardConnect(hContext, sReader, dwShareMode, dwProtocol, out hCard, out dwActive));
                dwProtocol = dwActive;
            }
            if (result != Result.Ok)
                return result;
            myProtocol = dwProtocol;
            return hCard;
        }

        public nuint Disconnect(nuint hCard, nuint dwDisposition)
        {
            return bWindows ? rc(WinSCard.SCardDisconnect(hCard, (uint)dwDisposition)) : rc(PCSCLite.SCardDisconnect(hCard, dwDisposition));
        }

        public nuint BeginTransAction(nuint hCard)
        {
            return bWindows ? rc(WinSCard.SCardBeginTransaction(hCard)) : rc(PCSCLite.SCardBeginTransaction(hCard));
        }

        public nuint EndTransAction(nuint hCard, nuint dwDisposition)
        {
            return bWindows ? rc(WinSCard.SCardEndTransaction(hCard, (uint)dwDisposition)) : rc(PCSCLite.SCardEndTransaction(hCard, dwDisposition));
        }

        /// <summary>
        /// Gives the card's answer, data and status word, or null when the transfer failed
        /// (e.g. the card was removed).
        /// </summary>
        public byte[] Transmit(nuint hCard, byte[] Command, nuint dwProtocol)
        {
            byte[] bReceive = new byte[65538];
            nuint result;
            int iLength;
            if (bWindows)
            {
                IO_REQUEST_WIN pci = new IO_REQUEST_WIN() { dwProtocol = (uint)dwProtocol, cbPciLength = 8 };
                uint cb = (uint)bReceive.Length;
                result = rc(WinSCard.SCardTransmit(hCard, ref pci, Command, (uint)Command.Length, IntPtr.Zero, bReceive, ref cb));
                iLength = (int)cb;
            }
            else
            {
                IO_REQUEST_LITE pci = new IO_REQUEST_LITE() { dwProtocol = dwProtocol, cbPciLength = (nuint)Marshal.SizeOf(typeof(IO_REQUEST_LITE)) };
                nuint cb = (nuint)bReceive.Length;
                result = rc(PCSCLite.SCardTransmit(hCard, ref pci, Command, (nuint)Command.Length, IntPtr.Zero, bReceive, ref cb));
                iLength = (int)cb;
            }
            if (result != Result.Ok)
                return null;
            byte[] bResponse = new byte[iLength];
            Array.Copy(bReceive, bResponse, iLength);
            return bResponse;
        }

        /// <summary>
        /// Gives the reader's answer, or null when the reader refused the control code.
        /// </summary>
        public byte[] SCardControl(nuint hCard, nuint CTLCODE, byte[] Command, nuint CommandLength)
        {
            byte[] bReceive = new byte[2048];
            nuint result;
            int iLength;
            if (bWindows)
            {
                uint cb;
                result = rc(WinSCard.SCardControl(hCard, (uint)CTLCODE, Command, (uint)CommandLength, bReceive, (uint)bReceive.Length, out cb));
                iLength = (int)cb;
            }
            else
            {
                nuint cb;
                result = rc(PCSCLite.SCardControl(hCard, CTLCODE, Command, CommandLength, bReceive, (nuint)bReceive.Length, out cb));
                iLength = (int)cb;
            }
            if (result != Result.Ok)
                return null;
            byte[] bResponse = new byte[iLength];
            Array.Copy(bReceive, bResponse, iLength);
            return bResponse;
        }

        /// <summary>
        /// Asks the reader for its PC/SC part 10 features (CM_IOCTL_GET_FEATURE_REQUEST, control
        /// code 3400). The answer is a list of tag, length 4, big-endian control code. Null when
        /// the reader has none.
        /// </summary>
        public TerminalFeatures getTerminalFeatures(nuint hCard)
        {
            nuint ctlGetFeatures = bWindows ? (nuint)(0x310000u + 3400u * 4u) : (nuint)(0x42000000u + 3400u);
            byte[] bFeatures = SCardControl(hCard, ctlGetFeatures, null, 0);
            if (bFeatures == null || bFeatures.Length < 6)
                return null;
            TerminalFeatures features = new TerminalFeatures();
            for (int i = 0; i + 6 <= bFeatures.Length; i += 6)
            {
                nuint code = (nuint)(uint)((bFeatures[i + 2] << 24) | (bFeatures[i + 3] << 16) | (bFeatures[i + 4] << 8) | bFeatures[i + 5]);
                switch (bFeatures[i])
                {
                    case 0x01: features.VerifyPin = true; features.pVerifyPinStart = code; break;
                    case 0x02: features.pVerifyPinFinish = code; break;
                    case 0x03: features.ModifyPin = true; features.pModifyPinStart = code; break;
                    case 0x04: features.pModifyPinFinish = code; break;
                    case 0x05: features.GetKeyPressed = true; features.pGet_Key_Pressed = code; break;
                    case 0x06: features.VerifyPinDirect = true; features.pVerifyPinDirect = code; break;
                    case 0x07: features.ModifyPinDirect = true; features.pModifyPinDirect = code; break;
                }
            }
            return features;
        }

        /// <summary>
        /// Nothing to keep alive: pcscd and winscard watch the card themselves.
        /// </summary>
        public void ReaderPoll(nuint hCard)
        {
        }

        /// <summary>
        /// The protocol agreed at the last Connect.
        /// </summary>
        public nuint GetProtocol()
        {
            return myProtocol;
        }
    }
}
