/*
 * Runs the built program as a separate process in a fresh temporary folder for each test, feeding
 * it tab-separated rows made by Row, then compares the rewritten file with expected
 * tilde-separated header (H) and detail (D) lines. Read masks field 19 of each header before
 * comparing. The tests cover grouping by check number, paging of long checks, the default file
 * name, an upper-case executable name, failure on an unreadable line and a missing file. The last
 * test calls Utility's helpers directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace NIS_Space.Tests
{
    public class ImportFileTests
    {
        /// <summary>
        /// Builds one 34-field input row: fields the parameters don't set get fixed filler, and the
        /// rest stay empty so each field keeps its index.
        /// </summary>
        static string Row(string checkNo, string currency, string addr2, string country, string invoice, string amount, string discount, string net)
        {
            string[] f = Enumerable.Repeat("", 34).ToArray();
            f[0] = "03.12.2015"; f[1] = "F1"; f[3] = "CA01"; f[4] = "STK"; f[5] = "Vendor " + checkNo;
            f[7] = addr2; f[8] = "Street"; f[9] = "City"; f[10] = country; f[11] = "Zip";
            f[12] = currency; f[13] = "1.0"; f[15] = "CK"; f[18] = checkNo; f[20] = currency;
            f[25] = invoice; f[26] = "20150301"; f[27] = "C"; f[28] = "D"; f[29] = amount; f[31] = discount; f[33] = net;
            return string.Join("\t", f);
        }

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The executable is expected beside the test assembly, so the test build must copy it
        /// there.
        /// </summary>
        static readonly string BuiltExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NIS_Space.exe");

        // Starts the built program (or the given copy of it) in dir, as a user would, and returns
        // its exit code.
        static int Run(string dir, string argument, string exe = null)
        {
            exe = exe ?? BuiltExe;
            // Under Mono the executable is started through "mono" with its quoted path first. Trim
            // drops the trailing space when the argument is empty, and leaves an empty argument
            // string on other runtimes.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : exe, ((mono ? "\"" + exe + "\" " : "") + argument).Trim())
            {
                WorkingDirectory = dir,
                UseShellExecute = false
            };
            using (Process process = Process.Start(start))
            {
                // A program that runs longer than 60 seconds fails the test. The exit code is read
                // only after the process has exited.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        // Reads the rewritten file with the header's time-based folder field (19) masked.
        static string[] Read(string path)
        {
            return File.ReadAllLines(path).Select(l =>
            {
                if (!l.StartsWith("H~")) return l;
                string[] f = l.Split('~');
                f[19] = "*";
                return string.Join("~", f);
            }).ToArray();
        }

        [Fact]
        public void FileOnCommandLineIsRewrittenInPlace()
        {
            string dir = NewFolder();
            string path = Path.Combine(dir, "in.DAT");
            File.WriteAllLines(path, new[]
            {
                Row("100", "CAD", "", "CA", "I1", "-10.5", "-1", "-9.5"),
                Row("200", "USD", "Suite 1", "us", "I2", "-20", "-2", "-18"),
                Row("100", "CAD", "", "CA", "I3", "5", "0.5", "4.5")
            });

            // The exit code is ignored here; only the file contents are checked.
            Run(dir, path);

            // Rows are grouped by check number, and their signs are flipped. Check 100's totals
            // are 10.5 + (-5) = 5.5, 1 + (-0.5) = 0.5 and 9.5 + (-4.5) = 5. USD maps to CA01U and
            // CAD to CA01C. For check 200, "Suite 1" appears before the city line and the expected
            // header carries no country value.
            Assert.Equal(new[]
            {
                "H~100~2015-03-12~STK~Vendor 100~City Street Zip~CA~~5.5~0.5~5~1.0~CAD~CK~CAD~CA01~CA01C~CA01~2015-03-12~*~CAD~~5.5~0.5~5~",
                "D~I1~20150301~C~D~10.5~1~9.5~",
                "D~I3~20150301~C~D~-5~-0.5~-4.5~",
                "H~200~2015-03-12~STK~Vendor 200~Suite 1~City Street Zip~~20~2~18~1.0~USD~CK~USD~CA01~CA01U~CA01~2015-03-12~*~USD~~20~2~18~",
                "D~I2~20150301~C~D~20~2~18~"
            }, Read(path));
            // The rewrite must not leave an output.txt file behind.
            Assert.False(File.Exists(Path.Combine(dir, "output.txt")));
        }

        [Fact]
        public void WithoutArgumentTheDefaultFileIsRewritten()
        {
            string dir = NewFolder();
            string path = Path.Combine(dir, "Payment_03122015_CA01C.DAT");
            // This name is the one the program is expected to use when no argument is given. A
            // discount of "0" comes out as "-0" in the detail line.
            File.WriteAllLines(path, new[] { Row("300", "CAD", "Unit 2", "CA", "I1", "-7", "0", "-7") });

            Run(dir, "");

            Assert.Equal(new[]
            {
                "H~300~2015-03-12~STK~Vendor 300~Unit 2~City Street Zip~CA~7~0~7~1.0~CAD~CK~CAD~CA01~CA01C~CA01~2015-03-12~*~CAD~~7~0~7~",
                "D~I1~20150301~C~D~7~-0~7~"
            }, Read(path));
        }

        [Fact]
        public void LongCheckIsPagedAndMarkedToBeContinued()
        {
            string dir = NewFolder();
            string path = Path.Combine(dir, "in.DAT");
            File.WriteAllLines(path,
                Enumerable.Range(1, 25).Select(n => Row("400", "CAD", "A", "CA", "L" + n, "-1", "0", "-1"))
                .Concat(Enumerable.Range(1, 20).Select(n => Row("500", "CAD", "A", "CA", "S" + n, "-1", "0", "-1"))));

            Run(dir, path);

            string[] lines = Read(path);
            string[] longFields = lines[0].Split('~');
            // A header whose check runs longer than one page carries the marker in field 21, and
            // field 8 still totals all 25 rows.
            Assert.Equal("********** TO BE CONTINUED **********", longFields[21]);
            Assert.Equal("25", longFields[8]);
            Func<string, int, int, string[]> details = (prefix, from, count) =>
                Enumerable.Range(from, count).Select(n => "D~" + prefix + n + "~20150301~C~D~1~-0~1~").ToArray();
            // Here rest is 5 real details plus 85 empty ones, which is 90 lines. With the first 20
            // details, this gives 20 + 90 + 90 = 200 lines after the first header.
            string[] rest = details("L", 21, 5).Concat(Enumerable.Repeat("D~~~~~~~~", 85)).ToArray();
            string[] expected = details("L", 1, 20).Concat(rest).Concat(rest).ToArray();
            Assert.Equal(expected, lines.Skip(1).Take(200).ToArray());

            string[] shortFields = lines[201].Split('~');
            Assert.Equal("500", shortFields[1]);
            Assert.Equal("", shortFields[21]);
            Assert.Equal(details("S", 1, 20), lines.Skip(202).ToArray());
        }

        [Fact]
        public void UpperCaseExeNameStillFindsThePath()
        {
            string dir = NewFolder();
            // The copy is given an upper-case name; the run must still exit with 0 and rewrite the
            // file.
            string exe = Path.Combine(dir, "NIS_SPACE.EXE");
            File.Copy(BuiltExe, exe);
            string path = Path.Combine(dir, "in.DAT");
            File.WriteAllLines(path, new[] { Row("600", "CAD", "A", "CA", "I1", "-1", "0", "-1") });

            Assert.Equal(0, Run(dir, path, exe));
            Assert.StartsWith("H~600~", File.ReadAllLines(path)[0]);
        }

        [Fact]
        public void UnreadableLineFailsAndKeepsTheFile()
        {
            string dir = NewFolder();
            string path = Path.Combine(dir, "in.DAT");
            // The trailing empty line must make the run fail with a non-zero exit code and leave
            // the input unchanged.
            string[] input = { Row("700", "CAD", "A", "CA", "I1", "-1", "0", "-1"), "" };
            File.WriteAllLines(path, input);

            Assert.NotEqual(0, Run(dir, path));
            Assert.Equal(input, File.ReadAllLines(path));
        }

        [Fact]
        public void MissingFileWritesNothing()
        {
            string dir = NewFolder();

            Run(dir, Path.Combine(dir, "missing.DAT"));

            // Nothing, not even a log or output file, may be created in the folder.
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public void UtilityReformatsDatesAmountsAndSpaces()
        {
            Assert.Equal("", Utility.TrimCheckDate(""));
            Assert.Equal("3/5/2015", Utility.TrimCheckDate("03/05/2015"));
            // A trailing minus moves to the front and the last two digits become the cents, so
            // "12345-" becomes "-123.45".
            Assert.Equal("-123.45", Utility.TrimAmount("12345-"));
            Assert.Equal("123.45", Utility.TrimAmount("12345"));
            // Each run of spaces, tabs and line breaks collapses to a single space.
            Assert.Equal("a b c", Utility.TrimSpace("a  \t b\r\n\nc"));
        }
    }
}
