/*
 * Formats trace lines for the wrappers: every overload builds its text and passes it to the first
 * Log, which adds the local time and level before writing to the Trace listeners.
 */
using System;
using System.Diagnostics;

namespace libPCSC
{
    public enum LogLevel
    {
        Debug,
        Error
    }

    /// <summary>
    /// Writes a wrapper's steps to the trace listeners, one line each with time and level.
    /// </summary>
    public class pcscLogging
    {
        public void Log(string sText, LogLevel level)
        {
            // The time keeps milliseconds and the enum prints by name, e.g. "14:03:07.125 Debug:
            // text".
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + ": " + sText);
        }

        public void Log(string sText, string sValue, LogLevel level)
        {
            Log(sText + sValue, level);
        }

        public void Log(string sText, byte[] bData, LogLevel level)
        {
            Log(sText + HelperClass.HexValuesToHexString(bData), level);
        }

        public void LogSep(string sText, LogLevel level)
        {
            Log("----- " + sText, level);
        }

        public void LogAsHex(string sText, UIntPtr value, LogLevel level)
        {
            // Hex without padding: a value of 31 prints as 0x1F.
            Log(sText + "0x" + ((ulong)value).ToString("X"), level);
        }

        public void LogAPDU(byte[] bAPDU, bool bCommand)
        {
            // APDUs always log at Debug level, tagged by direction.
            Log((bCommand ? "C-APDU: " : "R-APDU: ") + HelperClass.HexValuesToHexString(bAPDU), LogLevel.Debug);
        }

        public void LogResult(uint result)
        {
            // X8 pads to eight digits, so 0 prints as 0x00000000.
            Log("Result: 0x" + result.ToString("X8"), LogLevel.Debug);
        }
    }
}
