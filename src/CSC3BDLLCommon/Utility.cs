using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CSC3BDLLCommon
{
    public static class Utility
    {
        /// <summary>
        /// How long RunWithTimeout waits for one call; n stays below 1000, so this is plenty.
        /// </summary>
        const int TimeoutMilliseconds = 1000;

        public static Random RandGen { get; set; }

        public static List<FunctionCallData> Rows { get; } = new List<FunctionCallData>();

        /// <summary>
        /// Runs test(param) on a background thread and tells whether it finished in time. A call
        /// that never returns is left behind as a background thread, which a host that ends such
        /// threads at exit does not wait for (Mono does wait for one stuck in native code).
        /// </summary>
        public static bool RunWithTimeout(ParameterizedThreadStart test, object param)
        {
            var thread = new Thread(test) { IsBackground = true };
            thread.Start(param);
            return thread.Join(TimeoutMilliseconds);
        }

        /// <summary>
        /// Renders the rows as a plain-text table: a header line, then a line per row, each
        /// column padded to its widest cell.
        /// </summary>
        public static string ToStringTable(this IEnumerable<FunctionCallData> rows)
        {
            var lines = new List<string[]> { new[] { "FunctionCall", "DLLResult", "ExpectedResult", "Match", "Unmodified" } };
            lines.AddRange(rows.Select(row => new[] { row.FunctionCall, row.DLLResult, row.ExpectedResult, $"{row.Match}", $"{row.Unmodified}" }));
            var widths = Enumerable.Range(0, 5).Select(column => lines.Max(line => line[column].Length)).ToArray();
            return string.Join(Environment.NewLine, lines.Select(line => string.Join(" | ", line.Select((cell, column) => cell.PadRight(widths[column]))).TrimEnd()));
        }
    }
}
