/*
 * Runs PE1.exe as a child process under Mono from folders in the test output, then checks what it
 * prints: the table of calls, the auto-marking score and the hint shown when the DLL is missing.
 * It also calls the reference answers on PE1Test directly and tests Utility.RunWithTimeout on its
 * own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CSC3BDLLCommon;
using Xunit;

namespace PE1.Tests
{
    public class PE1Tests
    {
        /// <summary>
        /// Runs PE1.exe under Mono from a folder of the test output, as a user does, and returns
        /// what it printed.
        /// </summary>
        static string Run(string folder, string arguments, out int exitCode)
        {
            var start = new ProcessStartInfo("mono", "PE1.exe " + arguments)
            {
                WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder),
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, because a child that fills the
                // redirected pipe blocks, and waiting first would then deadlock.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void ManualCheckPrintsBothFunctionsForTenValues()
        {
            var output = Run("stand-in", "", out var exitCode);

            // Keeps only the table lines, drops the header and splits each row into trimmed cells:
            // 0 the call, 1 the DLL result, 2 the expected result, 3 Match.
            var rows = output.Split('\n').Where(line => line.Contains("|")).Skip(1).Select(line => line.Split('|').Select(cell => cell.Trim()).ToArray()).ToArray();
            Assert.Equal(20, rows.Length);
            // Rows come in pairs for one argument: aliquotSum(x) then classify(x). Ten values
            // therefore give 20 rows.
            for (int i = 0; i < 20; i += 2)
            {
                Assert.StartsWith("aliquotSum(", rows[i][0]);
                Assert.Equal(rows[i][0].Replace("aliquotSum", "classify"), rows[i + 1][0]);
            }
            Assert.All(rows, row => Assert.Equal(row[1], row[2]));
            Assert.All(rows, row => Assert.Equal("True", row[3]));
            Assert.Equal(0, exitCode);
        }

        [Theory]
        [InlineData("stand-in", "MARK<100>")]
        [InlineData("wrong", "MARK<050>")]
        public void AutoMarkingCountsMatchingCalls(string folder, string mark)
        {
            var output = Run(folder, "auto", out _);

            Assert.Contains(mark, output);
        }

        [Fact]
        public void MissingDllGivesAHintAndAnEmptyTable()
        {
            var output = Run("", "", out var exitCode);

            Assert.Contains("Ensure that the dll is in the same folder as this executable.", output);
            Assert.EndsWith("FunctionCall | DLLResult | ExpectedResult | Match | Unmodified", output.TrimEnd());
            Assert.NotEqual(0, exitCode);
        }

        [Fact]
        public void ReferenceAnswersFollowTheRules()
        {
            // Proper divisors of 12 are 1, 2, 3, 4 and 6, which sum to 16, and 1 has none.
            // Classify then gives 6 as perfect (1+2+3) → 0, 12 as abundant → 1 and 7 as deficient
            // (sum 1) → -1.
            Assert.Equal(16, PE1Test.aliquotSum_internal(12));
            Assert.Equal(0, PE1Test.aliquotSum_internal(1));
            Assert.Equal(0, PE1Test.classify_internal(6));
            Assert.Equal(1, PE1Test.classify_internal(12));
            Assert.Equal(-1, PE1Test.classify_internal(7));
        }

        [Fact]
        public void RunWithTimeoutTellsWhetherTheCallFinished()
        {
            var release = new ManualResetEvent(false);

            Assert.True(Utility.RunWithTimeout(_ => { }, null));
            // The thread blocks on the event, so Join gives up after the one-second limit and
            // returns false.
            Assert.False(Utility.RunWithTimeout(_ => release.WaitOne(), null));

            // Setting the event releases the thread left behind, so it finishes instead of staying
            // blocked.
            release.Set();
        }
    }
}
