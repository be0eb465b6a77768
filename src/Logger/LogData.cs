/*
 * Holds one log entry: level, time, text, host, version and debug details.
 */
using System;

namespace Taldavex.Logger
{
	public struct LogData
	{
		public LogLevel mLevel;
		public DateTime mTime;
		public string mText;

		public string mHostname;
		public string mVersion;

		public DebugInfo mDebug;
	}
}
