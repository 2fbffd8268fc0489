/*
 * Checks a native library's two exports against managed reference versions by calling both with
 * the same random integers, adding one row per comparison to the shared Utility.Rows table and one
 * point per match to score. Main picks the mode. With the single argument "auto", it uses an
 * unseeded generator, prelinks the imports, runs 50 values per function under a timeout and prints
 * a mark. Otherwise it seeds the generator with 42, tests ten values directly and turns load or
 * memory faults into hints. Utility.RandGen must be assigned before any test draws values.
 */
using CSC3BDLLCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace PE1
{
    internal class PE1Test
    {
        /// <summary>
        /// Count of matching comparisons, shared by both test methods; printed as the mark only in
        /// auto mode.
        /// </summary>
        static int score = 0;
        /// <summary>
        /// Set in Main before any test runs; when true, fatal native faults are logged and
        /// swallowed so marking continues.
        /// </summary>
        static bool auto = false;

        [DllImport("pe1.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int aliquotSum(int n);

        [DllImport("pe1.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int classify(int n);

        
        /// <summary>
        /// Sums each proper divisor of n by trial division from 1 to n-1, so 12 gives 1+2+3+4+6 =
        /// 16; for n of 1 or less the loop never runs and the sum is 0.
        /// </summary>
        public static int aliquotSum_internal(int n)
        {
            List<int> factorList = new List<int>();

            for (int i = 1; i < n; i++)
            {
                if (n % i == 0) factorList.Add(i);
            }

            return factorList.Sum();
        }

        /// <summary>
        /// Returns -1 when the divisor sum is below n, 1 when above, 0 when equal: 12 gives 16, so
        /// 1; 6 gives 1+2+3 = 6, so 0.
        /// </summary>
        public static int classify_internal(int n)
        {
            int sum = aliquotSum_internal(n);
            if (sum < n) return -1;
            else if (sum > n) return 1;
            else return 0;
        }

        /// <summary>
        /// Lets corrupted-state exceptions such as access violations raised inside the native call
        /// reach the catch block.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        static void test_aliquotSum(object param)
        {
            var n = (int)param;

            try
            {
                // The native call runs first, so if it faults no row is added and score is
                // unchanged.
                int dResult = aliquotSum(n);
                int eResult = aliquotSum_internal(n);

                bool match = dResult == eResult;
                var lineData = new FunctionCallData
                {
                    FunctionCall = $"aliquotSum({n})",
                    DLLResult = $"{dResult}",
                    ExpectedResult = $"{eResult}",
                    Match = match,
                    Unmodified = true,
                };
                Utility.Rows.Add(lineData);


                score += match ? 1 : 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: {0}", e);
                // These types mean the library is missing, malformed or broke the stack; outside
                // auto mode they are rethrown to Main's handlers, and any other exception is only
                // logged.
                if (e is AccessViolationException || e is BadImageFormatException || e is DllNotFoundException)
                {
                    Console.WriteLine(e.Message);
                    if (!auto) throw;
                }
                else
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        static void test_classify(object param)
        {
            var n = (int)param;

            try
            {
                int dResult = classify(n);
                int eResult = classify_internal(n);

                bool match = dResult == eResult;
                var lineData = new FunctionCallData
                {
                    FunctionCall = $"classify({n})",
                    DLLResult = $"{dResult}",
                    ExpectedResult = $"{eResult}",
                    Match = match,
                    Unmodified = true,
                };
                Utility.Rows.Add(lineData);

                score += match ? 1 : 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: {0}", e);
                if (e is AccessViolationException || e is BadImageFormatException || e is DllNotFoundException)
                {
                    Console.WriteLine(e.Message);
                    if (!auto) throw;
                }
                else
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        static void AutoMark()
        {
            Console.WriteLine("Auto marking");
            bool allFinishedInTime = true;

            try
            {
                // Resolves every DllImport up front, so a missing library or entry point fails
                // here before any test runs.
                Marshal.PrelinkAll(typeof(PE1Test));

                // The query is lazy, so each foreach re-enumerates it and calls Next again; the
                // classify loop therefore gets a different set of 50 values.
                var randList = Enumerable
                                .Repeat(0, 50)
                                .Select(i => Utility.RandGen.Next(1, 1000));

                foreach (var rand in randList)
                {
                    allFinishedInTime &= Utility.RunWithTimeout(test_aliquotSum, rand);
                }

                foreach (var rand in randList)
                {
                    allFinishedInTime &= Utility.RunWithTimeout(test_classify, rand);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }

            Console.WriteLine(Utility.Rows.ToStringTable());
            // D3 pads to three digits, so a score of 7 prints as 007; with every comparison
            // matching, the score is 100.
            Console.WriteLine("MARK<{0:D3}>", score);
        }

        [HandleProcessCorruptedStateExceptions]
        static void Main(string[] args)
        {
            if (args.Length == 1 && args[0].Equals("auto"))
            {
                auto = true;
                Utility.RandGen = new Random();
                AutoMark();
            }
            else
            {
                // A fixed seed makes manual runs repeatable, drawing the same ten values every
                // time.
                Utility.RandGen = new Random(42);

                try
                {
                    for (int i = 0; i < 10; i++)
                    {
                        var rand = Utility.RandGen.Next(1, 1000);

                        // Both functions get the same value; a rethrown fault ends the loop, but
                        // rows added so far still print below.
                        test_aliquotSum(rand);
                        test_classify(rand);
                    }
                }
                catch (AccessViolationException e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine("Ensure that functions have the correct entry/exit code.");
                    Console.WriteLine("Ensure that functions have the correct return with return value.");
                    // A nonzero exit code tells the calling process that the run failed.
                    Environment.ExitCode = -1;
                }
                catch (DllNotFoundException e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine("Ensure that the dll is in the same folder as this executable.");
                    Environment.ExitCode = -1;
                }
                catch (BadImageFormatException e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine("DLL structure incorrect!");
                    Environment.ExitCode = -1;
                }

                Console.WriteLine(Utility.Rows.ToStringTable());
            }
        }
    }
}
