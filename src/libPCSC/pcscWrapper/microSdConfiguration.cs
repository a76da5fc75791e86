namespace libPCSC.pcscWrapper
{
    /// <summary>
    /// Settings of the microSD transport for one card version ("V1" or "V3"; anything else is
    /// taken as V1): the reader name it shows, the ATR it reports, and how long it polls the
    /// status file for the card's answer (StatusRetries times StatusSleepingTime ms).
    /// </summary>
    public class microSdConfiguration
    {
        public microSdConfiguration(string sVersion)
        {
            MyName = (sVersion == "V3") ? "microSD TCOS V3" : "microSD TCOS V1";
            // A TCOS 3.1 card: historical bytes 80 00 05 6D 03 01 00 00 (see SmartCard.getMajorVersion).
            MyATR = new byte[] { 0x3B, 0x98, 0x11, 0x01, 0x80, 0x00, 0x05, 0x6D, 0x03, 0x01, 0x00, 0x00, 0x62 };
            StatusRetries = 100;
            StatusSleepingTime = 50;
        }

        public string MyName { get; private set; }
        public byte[] MyATR { get; private set; }
        public int StatusRetries { get; private set; }
        public int StatusSleepingTime { get; private set; }
    }
}
