// Stand-in for the host SDK (BelneVel.Common.Tracing): named trace sources over System.Diagnostics tracing.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BelneVel.Common.Tracing
{
  public class PrettyTraceSource
  {
    private readonly TraceSource source;

    public PrettyTraceSource(string name)
    {
      source = new TraceSource(name, SourceLevels.All);
    }

    /// <summary>Traces how long the bracket stayed open when it is disposed.</summary>
    public IDisposable OpenPerformanceLogBracket(string name)
    {
      var watch = Stopwatch.StartNew();
      return new Bracket(() => WriteLine("{0}: {1} ms", name, watch.ElapsedMilliseconds));
    }

    private class Bracket : IDisposable
    {
      private Action close;

      public Bracket(Action close)
      {
        this.close = close;
      }

      public void Dispose()
      {
        close?.Invoke();
        close = null;
      }
    }

    public void WriteLine(string message) => WriteLine(TraceEventType.Information, message);

    public void WriteLine(string format, params object[] args) => WriteLine(TraceEventType.Information, format, args);

    public void WriteLine(TraceEventType eventType, string message) => source.TraceEvent(eventType, 0, message);

    public void WriteLine(TraceEventType eventType, string format, params object[] args) => source.TraceEvent(eventType, 0, format, args);

    public void WriteException(Exception exception, bool includeInnerExceptions) => WriteException(exception, includeInnerExceptions, "");

    public void WriteException(Exception exception, bool includeInnerExceptions, string format, params object[] args)
    {
      string text = args.Length > 0 ? string.Format(format, args) : format;
      source.TraceEvent(TraceEventType.Error, 0, "{0} {1}{2}{3}", text, GetExceptionHeadline(exception), Environment.NewLine, GetExceptionDetails(exception, includeInnerExceptions));
    }

    public static string GetExceptionHeadline(Exception exception) => exception.GetType().Name + ": " + exception.Message;

    /// <summary>The stack trace, then each inner exception's headline and stack trace when asked for.</summary>
    public static string GetExceptionDetails(Exception exception, bool includeInnerExceptions)
    {
      var details = new System.Text.StringBuilder(exception.StackTrace);
      for (Exception e = exception.InnerException; includeInnerExceptions && e != null; e = e.InnerException)
        details.AppendLine().Append(GetExceptionHeadline(e)).AppendLine().Append(e.StackTrace);
      return details.ToString();
    }
  }

  public static class TraceSourceFactory
  {
    private static readonly Dictionary<string, PrettyTraceSource> sources = new Dictionary<string, PrettyTraceSource>();

    public static PrettyTraceSource GetSource(string name)
    {
      lock (sources)
      {
        PrettyTraceSource source;
        if (!sources.TryGetValue(name, out source))
          sources[name] = source = new PrettyTraceSource(name);
        return source;
      }
    }
  }
}
