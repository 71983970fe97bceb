/*
 * Drives each command through Program.Main as the executable starts it. Run writes the request
 * lines to a temporary file, calls Main, and reads back whatever the command left in that file.
 * Commands that open a dialog block inside its modal loop, so those tests first call Answer, whose
 * timer fires inside that loop and fills in or clicks the dialog. Tests that need folders create
 * fresh ones under the temp path.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The commands share the current folder and the dialogs one message loop
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorbeRel.Tests
{
    public class CommandTests
    {
        // Writes the request, starts the command as TorbeRel.exe does, and returns the reply (null when the file is gone)
        static string[] Run(string command, params string[] request)
        {
            // GetTempFileName already creates an empty, uniquely named file, so WriteAllLines only
            // replaces its content.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, request);
            Program.Main(new[] { command, file });
            return File.Exists(file) ? File.ReadAllLines(file) : null;
        }

        static string[] Words(string request)
        {
            // RemoveEmptyEntries drops the gaps left by repeated spaces, as in Exact, so each
            // number becomes exactly one request line.
            return request.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static string NewFolder()
        {
            // A random name gives a new empty folder on each call, so listings and dialogs see
            // only what the test puts there.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Answers the dialog that the command opens, from within the dialog's own message loop
        static void Answer(Action<Form> act)
        {
            // The timer ticks on this thread's message loop, which runs only while the command's
            // modal dialog is pumping messages.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // No form is open until the dialog appears, so the timer keeps polling every 200
                // ms until then.
                if (Application.OpenForms.Count == 0) return;
                timer.Dispose();
                // Assumes the dialog is the only open form.
                act(Application.OpenForms[0]);
            };
            timer.Start();
        }

        static void Click(Form form, string button)
        {
            form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        static double Number(string line)
        {
            // Invariant culture keeps '.' as the decimal point whatever the machine's regional
            // settings are.
            return double.Parse(line, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void QtimedelayWaitsTheGivenSeconds()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Run("Qtimedelay", "1");
            Run("Qtimedelay", "0.5");
            // The two waits add up to 1.5 s; the lower bound leaves 50 ms of slack, and the upper
            // bound leaves room for slow starts.
            Assert.InRange(watch.ElapsedMilliseconds, 1450, 6000);
        }

        [Theory]
        [InlineData("Yes", "1 :")]
        [InlineData("No", "0 :")]
        [InlineData("Cancel", "-1 :")]
        public void QyesnoRepliesTheButtonClicked(string button, string reply)
        {
            string caption = null;
            // The caption is kept and checked after Run returns, because Run blocks until the
            // click closes the dialog.
            Answer(form => { caption = form.Text; Click(form, button); });
            Assert.Equal(new[] { reply }, Run("Qyesno", "'Save?'", "2", "'Save@hrt'", "'@tabfile'", "YesNoCancel", "Question"));
            Assert.Equal("Save?", caption);
        }

        [Fact]
        public void QmessageClosesItselfAfterTheWaitAndDeletesTheRequest()
        {
            // A guard closes the box should MessageBoxEx fail to, so that the test ends
            Timer guard = new Timer { Interval = 10000 };
            guard.Tick += delegate { guard.Stop(); Application.OpenForms[0].Close(); };
            guard.Start();
            Stopwatch watch = Stopwatch.StartNew();
            // Null because the command removes the request file instead of leaving a reply in it.
            Assert.Null(Run("Qmessage", "'Note'", "1", "'Done'", "Information", "NO", "1"));
            guard.Dispose();
            // 9000 ms lies under the guard's 10000 ms, so a box that only the guard closed fails
            // the test.
            Assert.InRange(watch.ElapsedMilliseconds, 900, 9000);
        }

        [Fact]
        public void QfilenameRepliesTheChosenFile()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            Answer(form =>
            {
                // The exact type check skips controls derived from ComboBox, and the empty text
                // picks the one not yet filled in.
                form.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = "a.txt";
                Click(form, "Open");
            });
            string[] reply = Run("Qfilename", "'Pick'", "''", "'" + dir + "'", "NO", "NO", "x", "2", "'Text'", "'*.txt'");
            // In order: status 1, the folder, the full path, the name without extension, the
            // extension, then a closing colon.
            Assert.Equal(new[] { "1 :", "'" + dir + "' :", "'" + Path.Combine(dir, "a.txt") + "'", "'a'", "'txt'", ":" }, reply);
        }

        [Fact]
        public void QfilenameRepliesCancelMissingFolderAndError()
        {
            string dir = NewFolder();
            Answer(form => Click(form, "Cancel"));
            // Cancelling gives 0, and a second line that names a missing folder gives -1.
            Assert.Equal(new[] { "0 :" }, Run("Qfilename", "'Pick'", "''", "'" + dir + "'", "NO", "NO", "x", "1", "'All|*.*'"));
            Assert.Equal(new[] { "-1 :" }, Run("Qfilename", "'Pick'", "'nowhere'", "'" + dir + "'", "NO", "NO", "x", "1", "'All|*.*'"));
            // A filter of one part is no valid filter
            Assert.Equal(new[] { "-2 :" }, Run("Qfilename", "'Pick'", "''", "'" + dir + "'", "NO", "NO", "x", "1", "'All'"));
        }

        [Fact]
        public void QdirectoryRepliesTheChosenFolder()
        {
            string dir = NewFolder();
            Answer(form => Click(form, "OK"));
            // The quoted values carry a leading space, yet the reply names the folder without it.
            Assert.Equal(new[] { "1 :", "'" + dir + "' :" }, Run("Qdirectory", "' Choose'", "'/'", "' '", "' " + dir + "'", "YES"));
        }

        [Fact]
        public void QdirectoryRepliesCancelAndFoldersThatCannotBeOpened()
        {
            string dir = NewFolder();
            Answer(form => Click(form, "Cancel"));
            Assert.Equal(new[] { "0 :" }, Run("Qdirectory", "' Choose'", "'/'", "' '", "' " + dir + "'", "NO"));
            // A missing folder on the third line gives -1; on the fourth line it gives -2.
            Assert.Equal(new[] { "-1 :" }, Run("Qdirectory", "' Choose'", "'/'", "' " + dir + "/nowhere'", "' '", "NO"));
            Assert.Equal(new[] { "-2 :" }, Run("Qdirectory", "' Choose'", "'/'", "' '", "' " + dir + "/nowhere'", "NO"));
        }

        [Fact]
        public void QregistryReadsAPresentValueAndRepliesTwoForAMissingKeyOrValue()
        {
            // Through the stand-in in stubs/, which reads the folder tree named by TORBEREL_REGISTRY
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "HKLM", "SOFTWARE", "Acme"));
            // The file's trailing newline is absent from the reply, and a missing key and a
            // missing value both reply _()_2.
            File.WriteAllText(Path.Combine(root, "HKLM", "SOFTWARE", "Acme", "InstallDir"), "C:\\Acme\n");
            Environment.SetEnvironmentVariable("TORBEREL_REGISTRY", root);
            Assert.Equal(new[] { "C:\\Acme", "_()_2", "_()_2" },
                Run("Qregistry", "BIT64", "@REGMACHINE", "3", "'SOFTWARE\\Acme_()_InstallDir'", "'SOFTWARE\\Nowhere_()_InstallDir'", "'SOFTWARE\\Acme_()_Version'"));
        }

        [Fact]
        public void DirlistListsFilesAndSubfolderNames()
        {
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "d", "sub1"));
            Directory.CreateDirectory(Path.Combine(dir, "d", "Sub2"));
            string file = Path.Combine(dir, "d", "a.txt");
            // A file of 2048 bytes shows up as 2 in the line after its extension.
            File.WriteAllBytes(file, new byte[2048]);
            File.WriteAllText(Path.Combine(dir, "d", "b.dat"), "b");
            DateTime time = File.GetLastWriteTime(file);
            // Of the two filters only *.txt matches, so a.txt is listed and b.dat is not.
            string[] reply = Run("Dirlist", "'" + dir + "'", "'d'", "CHANGED", "2", "'*.txt'", "'*.csv'");
            // CHANGED swaps the case of every letter, so a.txt becomes A.TXT and Sub2 becomes
            // sUB2, and the expected folder is built the same way.
            string changed = new string(Path.Combine(dir, "d").Select(c => char.IsUpper(c) ? char.ToLower(c) : char.ToUpper(c)).ToArray());
            Assert.Equal(new[] { "1 :", "'" + changed + "' :", "1", "0", ":", "1 : -- List of files",
                "'A.TXT'", "'A'", "'TXT'", "2", $"'{time:dd-MM-yyyy}'", $"'{time:HH:mm:ss}'", "'----'", ":",
                "2 : -- List of Subdirectories" }, reply.Take(15));
            // The order of subfolders is not fixed, so the names are sorted ordinally first; 'S'
            // (0x53) comes before 's' (0x73).
            Assert.Equal(new[] { "'SUB1'", "'sUB2'" }, reply.Skip(15).Take(2).OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal(":", reply[17]);
        }

        [Theory]
        [InlineData("GIVEN", "'aB.Txt'")]
        [InlineData("LOWER", "'ab.txt'")]
        [InlineData("UPPER", "'AB.TXT'")]
        [InlineData("TITLE", "'Ab.txt'")]
        public void DirlistWritesNamesInTheCaseAsked(string tcase, string name)
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "aB.Txt"), "");
            // With one filter, index 5 holds the first file's name; TITLE turns aB.Txt into
            // Ab.txt.
            Assert.Equal(name, Run("Dirlist", "'" + dir + "'", "'.'", tcase, "1", "'*'")[5]);
        }

        [Fact]
        public void DirlistRepliesEmptyListsForAFolderNotFound()
        {
            // A missing subfolder gives status 0, an empty folder name and two lists with a count
            // of 0.
            Assert.Equal(new[] { "0 :", "'' :", "0", ":", "0 : -- List of files", ":", "0 : -- List of Subdirectories", ":" },
                Run("Dirlist", "'" + NewFolder() + "'", "'nowhere'", "GIVEN", "1", "'*'"));
        }

        [Fact]
        public void PermuteWritesEveryPermutationOfTheMultisetOnce()
        {
            // Symbols 1, 1, 2, 3: 4!/2! = 12 permutations
            string[] reply = Run("Permute", Words("3 2 1 1 12 1 2 3 4 5 6 7 8 9 10 11 12"));
            Assert.Equal("0", reply[0]);
            // Each permutation fills four lines after the leading 0, so 1 + 12 × 4 gives the 49
            // lines.
            string[] perms = Enumerable.Range(0, 12).Select(i => string.Join("", reply.Skip(1 + 4 * i).Take(4))).ToArray();
            Assert.Equal(49, reply.Length);
            Assert.Equal(12, perms.Distinct().Count());
            // Each permutation's digits sort to 1123, so every one rearranges the same multiset,
            // and Distinct shows that none repeats.
            Assert.All(perms, p => Assert.Equal("1123", new string(p.OrderBy(c => c).ToArray())));
        }

        [Fact]
        public void PermuteRepliesMinusOneForAZeroCount()
        {
            Assert.Equal(new[] { "-1" }, Run("Permute", Words("2 0 1 1 1")));
        }

        [Fact]
        public void RgbconvertRepliesTheComplementaryColours()
        {
            // Both cases fit each component becoming largest plus smallest minus itself: 10 20 30
            // gives 40-10, 40-20, 40-30; extra spaces are tolerated.
            Assert.Equal(new[] { "0 255 255", "30 20 10", ":" }, Run("Rgbconvert", "255 0 0", " 10  20 30"));
        }

        // y = 3 + 2*x1 - x2 exactly, over five studies
        const string Exact = "3 6 5 8 7  1 2 3 4 5  2 1 4 3 6";

        [Fact]
        public void RplsWithAllDimensionsIsLeastSquares()
        {
            // With an exact fit, Press at index 2 is near zero, and the betas at 4 and 5 and the
            // constant at 7 recover 2, -1 and 3.
            string[] reply = Run("Rpls", Words("5 2 2 1 2 " + Exact + " 0 0 1 0 1 1 0 0 0"));
            Assert.Equal(new[] { "0", ":  Ifail" }, reply.Take(2));
            Assert.InRange(Number(reply[2]), 0, 1e-20);
            Assert.Equal(new[] { ":  Press", ":  Beta", ":  Constant" }, new[] { reply[3], reply[6], reply[8] });
            Assert.Equal(2, Number(reply[4]), 10);
            Assert.Equal(-1, Number(reply[5]), 10);
            Assert.Equal(3, Number(reply[7]), 10);
        }

        [Fact]
        public void RplsLeaveOneOutGivesPressAndJackknifeOfLeastSquares()
        {
            // Each study its own group; the figures come from least squares with each study left out in turn
            string[] reply = Run("Rpls", Words("6 2 2 1 2 3.1 6.2 4.8 8.3 6.9 9.4  1 2 3 4 5 6  2 1 4 3 6 5  0 0 1 1 1 1 1 0 0"));
            double[] expected = { 0, 0.1966, 1.8958333333, -1.0208333333, 0.0355208333, -0.0237291667, 0.0235208333 };
            int[] at = { 0, 2, 4, 5, 7, 8, 9 };
            for (int i = 0; i < at.Length; i++)
            {
                // Each expected figure is compared with the reply line whose index sits at the
                // same position in at.
                Assert.Equal(expected[i], Number(reply[at[i]]), 8);
            }
            Assert.Equal(new[] { "NaN", ":  Constant" }, reply.Skip(11));
        }

        [Theory]
        [InlineData("5 2 0 1", "9")]
        [InlineData("5 1 2 1", "4")]
        [InlineData("5 2 2 1 3", "5")]
        [InlineData("5 2 2 1 2 " + Exact + " 0 0 0 0 1", "6")]
        [InlineData("5 2 2 1 2 " + Exact + " 0 0 1 0 1 3", "7")]
        [InlineData("2 2 2 1 2 3 6 1 2 2 1 0 0 1 0 1 1 0 0 0", "8")]
        public void RplsRepliesIfailForBadRequests(string request, string ifail)
        {
            // The first line is the Ifail code, such as 9 for 5 2 0 1, and the second line is its
            // label.
            Assert.Equal(new[] { ifail, ":  Ifail" }, Run("Rpls", Words(request)).Take(2));
        }
    }
}
