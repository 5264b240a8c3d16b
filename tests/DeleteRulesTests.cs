using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DeleteRules.Tests
{
    public class DeleteRulesTests
    {
        /*
         * Runs DeleteRules.exe under mono as a user does and returns all it printed.
         */
        private static string run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeleteRules.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /*
         * Help and each argument mistake print the usage without contacting Inventor.
         */
        [Fact]
        public void UsageIsPrintedForHelpAndArgumentMistakes()
        {
            string dir = Path.GetTempPath();
            string missing = Path.Combine(dir, Guid.NewGuid().ToString());

            string help = run("-h");
            string unknownType = run("-t", "foo", "-r", "R1", dir);
            string bare = run(dir, "-t", "ipt", "-r", "R1");
            string noValidPath = run("-t", "ipt", "-r", "R1", missing);

            Assert.Contains("SYNOPSIS:", help);
            Assert.Contains("Unrecognised extension: foo", unknownType);
            Assert.Contains("SYNOPSIS:", unknownType);
            Assert.Contains("SYNOPSIS:", bare);
            Assert.Contains("Invalid path. Ignoring: " + missing, noValidPath);
            Assert.True(noValidPath.IndexOf("Invalid path") < noValidPath.IndexOf("SYNOPSIS:"));
            foreach (string output in new[] { help, unknownType, bare, noValidPath })
            {
                Assert.DoesNotContain("Inventor instance", output);
            }
        }
    }
}
