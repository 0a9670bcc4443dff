// Stand-in for the suite platform's Result type (Welririx.Core).
using System;

namespace Welririx.Core
{
    /// <summary>
    /// Models an outcome as a code, severity, description and optional exception; only Error counts
    /// as failure, and + keeps the more severe operand, preferring a no-data result over a plain
    /// OK.
    /// </summary>
    public enum ResultSeverity { OK, Info, Warning, Error }

    public class Result
    {
        public int Code;
        public ResultSeverity Severity = ResultSeverity.OK;
        public string Description = string.Empty;
        public Exception Exception;
        private bool noData;

        public Result() { }
        public Result(long code, ResultSeverity severity, string description)
        {
            Code = (int)code; Severity = severity; Description = description ?? string.Empty;
        }
        public Result(long code, ResultSeverity severity, Exception ex) : this(code, severity, ex.Message, ex) { }
        public Result(long code, ResultSeverity severity, string description, Exception ex) : this(code, severity, description)
        {
            Exception = ex;
        }

        public static Result Success { get { return new Result(); } }
        public static Result NoDataFound { get { Result r = new Result(100, ResultSeverity.Info, "No data found"); r.noData = true; return r; } }

        public bool IsSuccess { get { return Severity != ResultSeverity.Error; } }
        public bool HasFailed { get { return !IsSuccess; } }
        public bool IsNoDataFound { get { return noData; } }

        public static Result operator +(Result a, Result b)
        {
            if (a == null) return b ?? Success;
            if (b == null) return a;
            return b.Severity > a.Severity || (b.noData && a.Severity == ResultSeverity.OK) ? b : a;
        }

        public override string ToString() { return Severity + " " + Code + ": " + Description; }
    }

    public class ResultException : Exception
    {
        public Result Result;
        public ResultException(Result result) : this(result.Description, result) { }
        public ResultException(string message, Result result) : base(message) { Result = result; }
    }
}
