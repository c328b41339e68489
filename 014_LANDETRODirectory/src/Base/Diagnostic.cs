using System.Diagnostics;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Thin wrapper over Trace.WriteLine, with cat as the category. Output goes only to the trace
    /// listeners configured for the process.
    /// </summary>
    public static class Diagnostic
    {
        public static void Debug(string text, string cat)
        {
            Trace.WriteLine(text, cat);
        }

        /// <summary>
        /// text is a format string for args, so its placeholders must match args; a stray brace
        /// throws FormatException.
        /// </summary>
        public static void Debug(string text, string cat, params string[] args)
        {
            Debug(string.Format(text, args), cat);
        }

        public static void DebugError(string text, string cat)
        {
            // e.g. "bind failed" is written as "Error: bind failed".
            Trace.WriteLine(string.Format("{0}: {1}", "Error", text), cat);
        }

        public static void DebugError(string text, string cat, params string[] args)
        {
            DebugError(string.Format(text, args), cat);
        }

        public static void DebugWarning(string text, string cat)
        {
            Trace.WriteLine(string.Format("{0}: {1}", "Warning", text), cat);
        }

        public static void DebugWarning(string text, string cat, params string[] args)
        {
            DebugWarning(string.Format(text, args), cat);
        }
    }
}
