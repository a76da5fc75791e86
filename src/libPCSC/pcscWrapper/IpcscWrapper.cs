/*
 * Contract for reaching PC/SC, with every handle, scope, share mode and protocol passed as nuint.
 * A context from EstablishContext feeds ListReaders, reader checks and Connect. The card handle
 * that Connect returns then feeds Transmit, SCardControl, BeginTransAction/EndTransAction and
 * finally Disconnect.
 */
using libPCSC;

namespace libPCSC.pcscWrapper
{
    public interface IpcscWrapper
    {
        bool IsRemotingClass { get; }
        nuint EstablishContext();
        nuint EstablishContext(nuint Scope);
        nuint ReleaseContext(nuint hContext);
        nuint IsValidContext(nuint hContext, nuint hCard);
        string[] ListReaders(nuint hContext);
        bool ReaderExists(nuint hContext, string ReaderName);
        bool ReaderEmpty(nuint hContext, string sReader);
        bool ReaderValidCard(nuint hContext, string sReader);
        TerminalFeatures getTerminalFeatures(nuint hCard);
        byte[] SCardControl(nuint hCard, nuint CTLCODE, byte[] Command, nuint CommandLength);
        readerChange[] watchReaders(nuint hContext);
        object getReaderState(nuint hContext, string  sReader);
        nuint Connect(nuint hContext, string sReader);
        /// <summary>
        /// dwProtocol is passed by ref, so the implementation can write a protocol value back to
        /// the caller.
        /// </summary>
        nuint Connect(nuint hContext, string sReader, nuint dwShareMode, ref nuint dwProtocol);
        nuint Disconnect(nuint hCard, nuint dwDisposition);
        nuint BeginTransAction(nuint hCard);
        nuint EndTransAction(nuint hCard, nuint dwDisposition);
        byte[] Transmit(nuint hCard, byte[] Command, nuint dwProtocol);
        void ReaderPoll(nuint hCard);
        nuint GetProtocol();
    } // End interface
} // End namespace
