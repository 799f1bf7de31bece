// Stand-in for MultiTools' tracing (Nokia.CareSuite.Diagnostics): one line on standard error a call.
using System;

namespace Nokia.CareSuite.Diagnostics
{
    public static class Tracer<T>
    {
        public static void WriteInformation(string format, params object[] args)
        {
            Write("Information", string.Format(format, args));
        }

        public static void WriteWarning(Exception exception, string message)
        {
            Write("Warning", message + ": " + exception.Message);
        }

        public static void WriteError(Exception exception)
        {
            Write("Error", exception.Message);
        }

        private static void Write(string level, string text)
        {
            Console.Error.WriteLine("{0} {1}: {2}", typeof(T).Name, level, text);
        }
    }
}
