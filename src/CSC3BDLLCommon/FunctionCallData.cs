namespace CSC3BDLLCommon
{
    /// <summary>
    /// One row of the table of calls: a call to the DLL, its answer and the reference answer.
    /// </summary>
    public class FunctionCallData
    {
        public string FunctionCall { get; set; }
        public string DLLResult { get; set; }
        public string ExpectedResult { get; set; }
        public bool Match { get; set; }
        public bool Unmodified { get; set; }
    }
}
