/*
 * Forwards info, warning and error calls to the ILogWriter given at construction, passing the
 * format string and arguments through unchanged, so one writer backs both the ILogSink and
 * ILogFormatter roles.
 */
#pragma warning disable
using System;

namespace App.Logging
{
    internal class LoggerAdapter: Subtitles2.ILogSink, Subtitles2.ILogFormatter
    {
        private readonly Subtitles2.ILogWriter writer;

        public LoggerAdapter(Subtitles2.ILogWriter writer)
        {
            this.writer = writer;
        }

        public void Info(string format, params Object[] args)
        {
            this.writer.WriteInfo(format, args);
        }

        public void Warning(string format, params Object[] args)
        {
            this.writer.WriteWarning(format, args);
        }

        public void Error(string format, params Object[] args)
        {
            this.writer.WriteError(format, args);
        }
	}
}
