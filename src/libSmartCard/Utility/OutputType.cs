/*
 * Categories of log output: comments, commands, responses, their errors, timer entries and log
 * clearing.
 */
using System.Runtime.InteropServices;

namespace libSmartCard.Utility
{
    [ComVisible(true)]
    public enum OutputType
    {
        Comment = 0,
        Command = 1,
        Resonse = 2,
        CommandError = 3,
        ResponseError = 4,
        Timer = 5,
        ClearLog = 6
    }
}
