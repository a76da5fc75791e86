/*
 * Runs PinStatus.exe under mono and checks its printed card and PIN lines. It runs first with the
 * HBA-transport profile in the reader and again after that card has been removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.examples
{
    public class PinStatusTests
    {
        private static string run()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PinStatus.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(start))
            {
                // The output is read to the end before WaitForExit, so the child cannot block on a
                // full pipe while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ShowsTheCardAndItsPin()
        {
            using (new StandIn("HBA-transport"))
            {
                string output = run();
                Assert.Contains("Virtual PCD 00 00 | 3B981101810005FF03000000F0", output);
                Assert.Contains("Kartennummer: 80276001081234567890", output);
                Assert.Contains("Kartentyp: elektronischer Arztausweis", output);
                Assert.Contains("PIN 01: Transport-PIN", output);
            }
            Assert.Contains("Keine Karte gefunden.", run());
        }
    }
}
