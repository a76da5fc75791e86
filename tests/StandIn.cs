/*
 * Runs VirtualCard.exe under mono as a child process with the profile as its argument, and blocks
 * until a PC/SC context sees a card in Reader. Remove kills the process and blocks until the card
 * is gone. The derived classes fix a profile and have parameterless constructors, as xUnit class
 * fixtures need.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using libPCSC.pcscWrapper;

namespace Tests
{
    /// <summary>
    /// Starts the card stand-in (stubs/VirtualCard) with a profile and waits until pcscd sees the
    /// card in the first virtual reader; Dispose takes the card out again.
    /// </summary>
    public class StandIn : IDisposable
    {
        public const string Reader = "Virtual PCD 00 00";
        private Process myProcess;

        public StandIn(string sProfile)
        {
            Insert(sProfile);
        }

        public void Insert(string sProfile)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualCard.exe");
            // The path is quoted so that a base directory containing spaces stays one argument.
            myProcess = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + sProfile) { UseShellExecute = false, RedirectStandardOutput = true });
            WaitFor(true);
        }

        public void Remove()
        {
            // A process that has already exited is not killed. Clearing myProcess lets Remove run
            // twice, as when Dispose follows an explicit Remove.
            if (myProcess != null && !myProcess.HasExited)
            {
                myProcess.Kill();
                myProcess.WaitForExit();
            }
            myProcess = null;
            WaitFor(false);
        }

        private static void WaitFor(bool bPresent)
        {
            pcscWrapperLocal wrapper = new pcscWrapperLocal();
            nuint ctx = wrapper.EstablishContext();
            try
            {
                // Polls up to 100 times, 100 ms apart (about ten seconds). One last check then
                // decides between returning and throwing a TimeoutException, and the context is
                // released either way.
                for (int i = 0; i < 100 && wrapper.ReaderValidCard(ctx, Reader) != bPresent; i++)
                    Thread.Sleep(100);
                if (wrapper.ReaderValidCard(ctx, Reader) != bPresent)
                    throw new TimeoutException("the card stand-in did not " + (bPresent ? "arrive" : "leave"));
            }
            finally
            {
                wrapper.ReleaseContext(ctx);
            }
        }

        public void Dispose()
        {
            Remove();
        }
    }

    public class HBACard : StandIn { public HBACard() : base("HBA") { } }
    public class TCOS2Card : StandIn { public TCOS2Card() : base("TCOS2") { } }
    public class TCOS3Card : StandIn { public TCOS3Card() : base("TCOS3") { } }
    public class TCOS4Card : StandIn { public TCOS4Card() : base("TCOS4") { } }
    public class SMCBCard : StandIn { public SMCBCard() : base("SMCB") { } }
}
