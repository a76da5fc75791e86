namespace libPCSC.pcscRemote
{
    /// <summary>
    /// CRAPDU is RAPDU and CAPDU together, so each value can be tested as a flag.
    /// </summary>
    public enum LogState
    {
        NoLog = 0x0,
        RAPDU = 0x1,
        CAPDU = 0x10,
        CRAPDU = 0x11
    } //End enum
} //End namespace
