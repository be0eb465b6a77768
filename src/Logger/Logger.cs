/*
 * Builds a LogData record for each message, stamped with the UTC time, the level and the source
 * location of a chosen stack frame, and hands it to a subclass's WriteLog. The per-level wrappers
 * pass mStackLevel to Log, so the recorded location is the wrapper's caller rather than the
 * wrapper itself.
 */
using System;
using System.Diagnostics;

namespace Taldavex.Logger
{
	public struct DebugInfo {
		public int mLine;
		public int mColumn;
		public string mFile;
		public string mMethod;

		public DebugInfo(string file, string method, int line, int column) {
			mFile = file;
			mMethod = method;
			mLine = line;
			mColumn = column;
		}
	}

	public abstract class Logger
	{
		/// <summary>
		/// Frame 0 is Log, frame 1 the wrapper such as Warn, and frame 2 the code that called the
		/// wrapper; a subclass that adds another wrapper layer must raise this.
		/// </summary>
		protected int mStackLevel = 2;

		protected Logger() {}

		#region Log functions	
		public void Emergency(string txt){
			Log( LogLevel.Emergency, txt, mStackLevel );
		}
		
		public void Alert(string txt){
			Log( LogLevel.Alert, txt, mStackLevel );
		}
		
		public void Critical(string txt){
			Log( LogLevel.Critical, txt, mStackLevel );
		}
		
		public void Error(string txt){
			Log( LogLevel.Error, txt, mStackLevel );
		}
		
		public void Warn(string txt){
			Log( LogLevel.Warn, txt, mStackLevel );
		}
		
		public void Notice(string txt){
			Log( LogLevel.Notice, txt, mStackLevel );
		}
		
		public void Info(string txt){
			Log( LogLevel.Info, txt, mStackLevel );
		}
		
		public void Debug(string txt){
			Log( LogLevel.Debug, txt, mStackLevel );
		}
		
		public void Verbose(string txt){
			Log( LogLevel.Verbose, txt, mStackLevel );
		}
		
		public void Silly(string txt){
			Log( LogLevel.Silly, txt, mStackLevel );
		}

		/// <summary>
		/// Logs the exception's full ToString text, stack trace included, at Error level.
		/// </summary>
		public void Exception(Exception ex) {
			Log( LogLevel.Error, ex.ToString(), mStackLevel );
		}

		#region Log with args
		public void Emergency(string fmt, params object[] args){
			// string.Format throws FormatException when fmt refers to more arguments than args
			// holds, so a malformed message throws from the logging call itself.
			Log( LogLevel.Emergency, string.Format(fmt, args), mStackLevel );
		}
		
		public void Alert(string fmt, params object[] args){
			Log( LogLevel.Alert, string.Format(fmt, args), mStackLevel );
		}
		
		public void Critical(string fmt, params object[] args){
			Log( LogLevel.Critical, string.Format(fmt, args), mStackLevel );
		}
		
		public void Error(string fmt, params object[] args){
			Log( LogLevel.Error, string.Format(fmt, args), mStackLevel );
		}
		
		public void Warn(string fmt, params object[] args){
			Log( LogLevel.Warn, string.Format(fmt, args), mStackLevel );
		}
		
		public void Notice(string fmt, params object[] args){
			Log( LogLevel.Notice, string.Format(fmt, args), mStackLevel );
		}
		
		public void Info(string fmt, params object[] args){
			Log( LogLevel.Info, string.Format(fmt, args), mStackLevel );
		}
		
		public void Debug(string fmt, params object[] args){
			Log( LogLevel.Debug, string.Format(fmt, args), mStackLevel );
		}
		
		public void Verbose(string fmt, params object[] args){
			Log( LogLevel.Verbose, string.Format(fmt, args), mStackLevel );
		}
		
		public void Silly(string fmt, params object[] args){
			Log( LogLevel.Silly, string.Format(fmt, args), mStackLevel );
		}
		#endregion
		#endregion

		#region Core functions
		/// <summary>
		/// The default stackLevel of 1 records the direct caller of Log. No level filtering happens
		/// here; every call reaches WriteLog.
		/// </summary>
		public void Log(LogLevel level, string txt, int stackLevel = 1) {
			LogData logData = default(LogData);
			logData.mLevel = level;
			logData.mTime = DateTime.UtcNow;
			logData.mText = txt;

			var st = new StackTrace(true);
			// GetFrame returns null when the stack is shallower than stackLevel, which leaves the
			// location fields at their defaults; StackTrace(true) makes file, line and column
			// available when symbols exist.
			var sf = st.GetFrame(stackLevel);

			if( sf != null )
			{
				logData.mDebug.mFile = sf.GetFileName();
				logData.mDebug.mMethod = sf.GetMethod().Name;
				logData.mDebug.mLine = sf.GetFileLineNumber();
				logData.mDebug.mColumn = sf.GetFileColumnNumber();
			}

			WriteLog(logData);
		}

		public abstract void WriteLog(LogData logData);
		#endregion
	}
}
