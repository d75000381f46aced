/*
 * Condenses an exception's stack trace to the application's own frames on a single line.
 */
using System;
using System.Linq;

namespace KwayExceptionLib
{
    public static class ExceptionExtension
    {
        /// <summary>
        /// 簡化的堆疊: 只留下框架以外的呼叫點，由內而外以 " <- " 串接
        /// </summary>
        public static string GetSimplifiedStackTrace(this Exception ex)
        {
            if (ex?.StackTrace == null)
                return string.Empty;
            // Frames starting with "at System." or "at Microsoft." are dropped. The rest keep
            // their "at " prefix, giving for example "at A.B() <- at A.Main()".
            var frames = ex.StackTrace.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim())
                .Where(line => !line.StartsWith("at System.") && !line.StartsWith("at Microsoft."));
            return string.Join(" <- ", frames);
        }
    }
}
