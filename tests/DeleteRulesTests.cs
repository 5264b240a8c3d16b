/*
 * Tests run the built DeleteRules.exe under mono as a separate process and judge it only by its
 * combined printed output and by the files left on disk. Each document is a text file listing one
 * rule name a line, so a deletion is checked by reading the file back. The first test checks that
 * help and argument mistakes stop at the usage text. The second builds a temporary folder tree and
 * checks which files lose which rules.
 */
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
            // Each argument is wrapped in double quotes so that a path containing spaces reaches
            // the program as one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                // Standard output is read to its end before standard error, so the returned string
                // holds all stdout text and then all stderr text, and the assertions check content
                // rather than interleaving.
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
            // A fresh GUID name under the temp folder gives a path that does not exist.
            string missing = Path.Combine(dir, Guid.NewGuid().ToString());

            string help = run("-h");
            string unknownType = run("-t", "foo", "-r", "R1", dir);
            // The folder comes before the options here, which the program must treat as a mistake.
            string bare = run(dir, "-t", "ipt", "-r", "R1");
            string noValidPath = run("-t", "ipt", "-r", "R1", missing);

            Assert.Contains("SYNOPSIS:", help);
            Assert.Contains("Unrecognised extension: foo", unknownType);
            Assert.Contains("SYNOPSIS:", unknownType);
            Assert.Contains("SYNOPSIS:", bare);
            Assert.Contains("Invalid path. Ignoring: " + missing, noValidPath);
            // The invalid-path warning must be printed before the usage text.
            Assert.True(noValidPath.IndexOf("Invalid path") < noValidPath.IndexOf("SYNOPSIS:"));
            foreach (string output in new[] { help, unknownType, bare, noValidPath })
            {
                // None of these runs may get as far as starting Inventor.
                Assert.DoesNotContain("Inventor instance", output);
            }
        }

        /*
         * The named rules go from the asked-for types in the folder and its sub-folders; other
         * types and OldVersions folders stay as they were.
         */
        [Fact]
        public void RulesAreDeletedFromMatchingFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string missing = dir + "-missing";
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            Directory.CreateDirectory(Path.Combine(dir, "OldVersions"));
            string part = Path.Combine(dir, "part.ipt");
            string assembly = Path.Combine(dir, "sub", "assembly.iam");
            string drawing = Path.Combine(dir, "drawing.idw");
            string oldPart = Path.Combine(dir, "OldVersions", "part.ipt");
            // Part loses R1 and R2, leaving Keep. The assembly in the sub-folder loses R1. The
            // drawing keeps R1 because idw is not asked for. The part under OldVersions keeps R1
            // despite being an ipt.
            File.WriteAllLines(part, new[] { "R1", "Keep", "R2" });
            File.WriteAllLines(assembly, new[] { "R1", "Keep" });
            File.WriteAllLines(drawing, new[] { "R1" });
            File.WriteAllLines(oldPart, new[] { "R1" });

            // Repeated -t and -r flags add up. The missing folder is reported but does not stop
            // the valid one from being processed.
            string output = run("-t", "ipt", "-t", "iam", "-r", "R1", "-r", "R2", dir, missing);

            Assert.Equal(new[] { "Keep" }, File.ReadAllLines(part));
            Assert.Equal(new[] { "Keep" }, File.ReadAllLines(assembly));
            Assert.Equal(new[] { "R1" }, File.ReadAllLines(drawing));
            Assert.Equal(new[] { "R1" }, File.ReadAllLines(oldPart));
            Assert.Contains("Invalid path. Ignoring: " + missing, output);
            Assert.Contains("Inventor instantiated.", output);
            Assert.Contains("Deleting rule:'R1' from file:'" + part + "'", output);
            Assert.Contains("Deleting rule:'R1' from file:'" + assembly + "'", output);
            // Cleanup runs only if every assertion passed, so a failing run leaves its folder
            // behind.
            Directory.Delete(dir, true);
        }
    }
}
