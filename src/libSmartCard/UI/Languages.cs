/*
 * UI language selection; Unknown uses 99, apart from the numbered languages.
 */
using System;
using System.Runtime.InteropServices;

namespace libSmartCard.UI
{
    [ComVisible(true)]
    public enum Languages
    {
        German = 1,
        English = 2,
        Unknown = 99
    }// End Enum
}// End namespace
