using System;

namespace libPCSC
{
    /// <summary>
    /// One reader whose state changed while watching: the state before and after (SCARD_STATE
    /// bits). What happened is read from the two states.
    /// </summary>
    public class readerChange
    {
        public string Reader;
        public uint OldState;
        public uint NewState;
        public byte[] ATR;

        private bool Was(Status.SCARD_STATE s) { return (OldState & (uint)s) != 0; }
        private bool Is(Status.SCARD_STATE s) { return (NewState & (uint)s) != 0; }

        public bool CardInserted
        {
            get { return !Was(Status.SCARD_STATE.PRESENT) && Is(Status.SCARD_STATE.PRESENT); }
        }

        public bool CardRemoved
        {
            get { return Was(Status.SCARD_STATE.PRESENT) && !Is(Status.SCARD_STATE.PRESENT); }
        }

        /// <summary>
        /// A reader that was unknown before and is known now.
        /// </summary>
        public bool ReaderAdded
        {
            get { return Was(Status.SCARD_STATE.UNKNOWN) && !Is(Status.SCARD_STATE.UNKNOWN); }
        }

        public bool ReaderRemoved
        {
            get { return !Was(Status.SCARD_STATE.UNKNOWN) && Is(Status.SCARD_STATE.UNKNOWN); }
        }
    }

    /// <summary>
    /// What CardFactory reports when a reader or its card changes.
    /// </summary>
    public class ReaderChangedArgs : EventArgs
    {
        public ReaderChangedArgs(string sReader, string sMessage, bool bCardInserted, bool bCardRemoved, bool bReaderRemoved, bool bReaderAdded, byte[] bATR)
        {
            Reader = sReader;
            CardInserted = bCardInserted;
            CardRemoved = bCardRemoved;
        }

        public string Reader { get; private set; }
        public bool CardInserted { get; private set; }
        public bool CardRemoved { get; private set; }
    }
}
