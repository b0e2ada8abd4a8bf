/*
 * Wraps the PrettyTraceSource returned by TraceSourceFactory with two nesting mechanisms. Actions
 * are timed brackets whose start, state and completion lines are written as they happen, indented
 * two spaces for each open action. Blocks buffer every line written while they are open, including
 * action lines and exceptions. A closed inner block is folded into its parent, and the text is
 * released only when the outermost block closes. Every WriteLine and WriteException overload sends
 * output to the innermost open block when one exists, and otherwise straight to the wrapped trace;
 * FlushAll closes whatever is still open.
 */
using BelneVel.Common.Tracing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace BelneVel.WopCore.SmartHmi.Utils
{
    public class AdvancedPrettyTraceSource
    {
        public AdvancedPrettyTraceSource(string sourceId)
        {
            trace = TraceSourceFactory.GetSource(sourceId);
            Brackets = new List<TraceBracket>();
            Blocks = new List<TraceBlock>();
        }

        /// <summary>
        /// Underlying trace, which receives output only while no block is open.
        /// </summary>
        private PrettyTraceSource trace;


        #region "Action"

        /// <summary>
        /// An open action: its name and the moment it began, used to report elapsed time.
        /// </summary>
        private class TraceBracket
        {
            public TraceBracket(string action)
            {
                Action = action;
                Start = DateTime.Now;
            }

            public string Action { get; }
            public DateTime Start { get; }
        }

        /// <summary>
        /// Open actions in opening order; the last entry is the innermost and the only one
        /// StateAction and CloseAction touch.
        /// </summary>
        private List<TraceBracket> Brackets;

        public void BeginAction(string action)
        {
            TraceBracket trc = new TraceBracket(action);
            // The indent is computed before the new action is added, so a top-level start line has
            // no indent. Its state and completion lines are computed with the action already in
            // the list, so they get two spaces.
            var indent = Brackets.Aggregate("", (cum, cur) => cum + "  ");
            // This goes through WriteLine, so while a block is open the line is buffered in that
            // block instead of being written.
            WriteLine(TraceEventType.Information, "{0}Starting Action \"{1}\" ...", indent, action);
            Brackets.Add(trc);
        }

        public void StateAction(string state)
        {
            // StateAction and CloseAction do nothing when no action is open.
            if (Brackets.Count > 0)
            {
                var trc = Brackets.Last();

                var indent = Brackets.Aggregate("", (cum, cur) => cum + "  ");
                // Elapsed time since BeginAction, printed in TimeSpan form.
                var upTime = (DateTime.Now - trc.Start);
                WriteLine(TraceEventType.Information, "{0}Action \"{1}\" State \"{2}\", At {3}.", indent, trc.Action, state, upTime);
            }
        }

        public void CloseAction()
        {
            if (Brackets.Count > 0)
            {
                var trc = Brackets.Last();

                var indent = Brackets.Aggregate("", (cum, cur) => cum + "  ");
                var upTime = (DateTime.Now - trc.Start);
                WriteLine(TraceEventType.Information, "{0}Action \"{1}\" completed, took {2}.", indent, trc.Action, upTime);
                // Removing by reference drops exactly this innermost action, so the next
                // CloseAction reports its parent.
                Brackets.Remove(trc);
            }
        }

        #endregion


        #region "Blocks"

        /// <summary>
        /// Buffered output of one block; EventType tracks the most severe event seen and starts at
        /// Verbose.
        /// </summary>
        private class TraceBlock
        {
            public TraceBlock(string action)
            {
                Action = action;
                Start = DateTime.Now;
                LogText = new StringBuilder();
                EventType = TraceEventType.Verbose;
            }

            public string Action { get; }
            public DateTime Start { get; }
            public StringBuilder LogText { get; }
            public TraceEventType EventType { get; private set; }

            /// <summary>
            /// TraceEventType values grow as severity falls (Critical 1, Error 2, Warning 4,
            /// Information 8, Verbose 16), so keeping only smaller values retains the most severe.
            /// For example, Error followed by Information leaves Error.
            /// </summary>
            public void SetType(TraceEventType eventType)
            {
                if (eventType < EventType)
                {
                    EventType = eventType;
                }
            }
        }

        /// <summary>
        /// Open blocks in opening order; the last is the innermost and receives all routed output.
        /// </summary>
        private List<TraceBlock> Blocks;

        public void BeginBlock(string action)
        {
            TraceBlock block = new TraceBlock(action);
            // A block is at least Information from its start, so even a block with no other lines
            // is written at that level.
            block.SetType(TraceEventType.Information);
            block.LogText.AppendFormat("Starting Block \"{0}\" ...", block.Action);
            block.LogText.AppendLine();
            Blocks.Add(block);
        }

        public void StateBlock(string state)
        {
            if (Blocks.Count > 0)
            {
                var block = Blocks.Last();

                var upTime = (DateTime.Now - block.Start);
                block.LogText.AppendFormat("[State] \"{0}\", At {1}.", state, upTime);
                block.SetType(TraceEventType.Information);
                block.LogText.AppendLine();
            }
        }

        public void CloseBlock()
        {
            if (Blocks.Count > 0)
            {
                var block = Blocks.Last();

                var upTime = (DateTime.Now - block.Start);
                block.LogText.AppendFormat("\"{0}\" Completed, took {1}.", block.Action, upTime);
                block.LogText.AppendLine();

                // The indent is two spaces per open block, counted before removal. An inner block
                // closed at depth 2 is therefore folded into its parent with four spaces per line;
                // for an outermost block the indent is not used.
                var indent = Blocks.Aggregate("", (cum, cur) => cum + "  ");
                Blocks.Remove(block);
                if (Blocks.Count > 0)
                {
                    // The inner text goes only into the parent's buffer and reaches the trace when
                    // the outermost block closes.
                    Blocks.Last().LogText.AppendLine(IndenteLines(block.LogText.ToString(),indent));
                }
                else
                {
                    // For the outermost block, the whole buffer is written as one entry at the
                    // block's most severe type. A leading newline makes it start on its own line.
                    WriteLine(block.EventType, Environment.NewLine + block.LogText.ToString());
                }
            }
        }

        #endregion


        private bool HasOpenBlock
        {
            get => Blocks.Count > 0;
        }

        /// <summary>
        /// Blocks are closed first, innermost outward, so their buffered text is emitted and the
        /// action completion lines that follow go straight to the trace.
        /// </summary>
        public void FlushAll()
        {
            while(Blocks.Count>0)
            {
                CloseBlock();
            }

            while (Brackets.Count > 0)
            {
                CloseAction();
            }


        }

        #region "WriteLine"

        /// <summary>
        /// The overloads without an event type raise an open block to at least Information.
        /// </summary>
        public void WriteLine(string message)
        {
            try
            {
                if (HasOpenBlock)
                {
                    Blocks.Last().LogText.AppendLine(message);
                    Blocks.Last().SetType(TraceEventType.Information);
                }
                else
                {
                    trace.WriteLine(message);
                }
            }
            catch (Exception)
            {
                // Disable all exception of the trace
            }
        }

        /// <summary>
        /// In block mode string.Format runs here, so a malformed format or a missing argument
        /// throws and the catch drops the line.
        /// </summary>
        public void WriteLine(string format, params object[] args)
        {
            try
            {
                if (HasOpenBlock)
                {
                    Blocks.Last().LogText.AppendLine(string.Format(format, args));
                    Blocks.Last().SetType(TraceEventType.Information);
                }
                else
                {
                    trace.WriteLine(format, args);
                }
            }
            catch (Exception)
            {
                // Disable all exception of the trace
            }
        }

        /// <summary>
        /// The given type is passed to SetType, so an Error line raises an open block to Error
        /// while a Verbose line leaves it unchanged.
        /// </summary>
        public void WriteLine(TraceEventType eventType, string message)
        {
            try
            {
                if (HasOpenBlock)
                {
                    Blocks.Last().LogText.AppendLine(message);
                    Blocks.Last().SetType(eventType);
                }
                else
                {
                    trace.WriteLine(eventType, message);
                }
            }
            catch (Exception)
            {
                // Disable all exception of the trace
            }
        }

        public void WriteLine(TraceEventType eventType, string format, params object[] args)
        {
            try
            {
                if (HasOpenBlock)
                {
                    Blocks.Last().LogText.AppendLine(string.Format(format, args));
                    Blocks.Last().SetType(eventType);
                }
                else
                {
                    trace.WriteLine(eventType, format, args);
                }
            }
            catch (Exception)
            {
                // Disable all exception of the trace
            }
        }
        #endregion

        /// <summary>
        /// Delegates with an empty format, so no message line precedes the exception.
        /// </summary>
        public void WriteException(Exception exception)
        {
            WriteException(exception, string.Empty);
        }

        public void WriteException(Exception exception, string format, params object[] args)
        {
            // Inner exceptions are always included, both in block mode and when delegating to the
            // trace.
            var includeInnerExceptions = true;
            try
            {
                if (HasOpenBlock)
                {
                    StringBuilder sb = new StringBuilder();

                    // Only a non-empty format produces a message line before the exception
                    // headline.
                    if (format != string.Empty)
                    { 
                        sb.AppendFormat(format, args);
                        sb.AppendLine();
                    }

                    sb.AppendLine(PrettyTraceSource.GetExceptionHeadline(exception));
                    sb.Append(PrettyTraceSource.GetExceptionDetails(exception, includeInnerExceptions));
                    // The message, headline and details are indented two spaces and followed by a
                    // blank line, and the block is then marked Error.
                    Blocks.Last().LogText.AppendLine(IndenteLines(sb.ToString(),"  "));
                    Blocks.Last().LogText.AppendLine("");
                    Blocks.Last().SetType(TraceEventType.Error);
                }
                else
                {
                    trace.WriteException(exception, includeInnerExceptions, format, args);
                }
            }
            catch (Exception)
            {
                // Disable all exception of the trace
            }
        }

        /// <summary>
        /// Splits on '\n', strips '\r', prefixes every line with indent and rejoins with
        /// Environment.NewLine; TrimEnd then removes the trailing newline and any trailing blanks.
        /// For example, "a\r\nb\r\n" with "  " gives "  a\r\n  b". On any exception the text is
        /// returned unchanged.
        /// </summary>
        private static string IndenteLines(string text,string indent="")
        {
            try
            {
                var lines = SplitLines(text);
                var indentedLines = lines.Select((l) => indent + l);
                string x2 = indentedLines?.Aggregate("", (cum, line) => cum + line + Environment.NewLine).TrimEnd();
                return x2;
            }
            catch (Exception)
            {
                // Ignore it!
            }

            return text;
        }

        private static IEnumerable<string> SplitLines(string text)
        {
            // Splitting on '\n' and trimming '\r' handles both \n and \r\n line endings.
            return Array.ConvertAll(text.Split('\n'), (l) => l.Trim('\r'));
        }
    }
}
