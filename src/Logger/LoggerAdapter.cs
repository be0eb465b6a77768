using System;

namespace Taldavex.Logger
{
	/// <summary>
	/// Hands each entry to the writer the host gives.
	/// </summary>
	public class LoggerAdapter : Logger
	{
		private readonly Action<LogData> Writer;

		public LoggerAdapter(Action<LogData> writer)
		{
			Writer = writer;
		}

		public override void WriteLog(LogData logData)
		{
			Writer(logData);
		}
	}
}
