// Stand-in for MiniProfiler v3 (StackExchange.Profiling, package for System.Web; not served): a plain
// profiler that times named steps of the current request and writes each step's duration to the trace.
using System;
using System.Diagnostics;
using System.Web;

namespace StackExchange.Profiling
{
    public class MiniProfiler
    {
        private const string ItemKey = "StackExchange.Profiling.MiniProfiler";

        /// <summary>
        /// The profiler of the current HTTP request; null outside a request.
        /// </summary>
        public static MiniProfiler Current
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                    return null;
                var profiler = context.Items[ItemKey] as MiniProfiler;
                if (profiler == null)
                    context.Items[ItemKey] = profiler = new MiniProfiler();
                return profiler;
            }
        }
    }

    public static class MiniProfilerExtensions
    {
        /// <summary>
        /// Starts timing a named step; disposing the result ends it. A null profiler gives null,
        /// which a using block accepts.
        /// </summary>
        public static IDisposable Step(this MiniProfiler profiler, string name)
        {
            return profiler == null ? null : new Timing(name);
        }
    }

    public class Timing : IDisposable
    {
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public Timing(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Dispose()
        {
            _watch.Stop();
            Trace.WriteLine(string.Format("MiniProfiler step '{0}': {1} ms", Name, _watch.ElapsedMilliseconds));
        }
    }
}
