namespace Taldavex.Logger
{
	/// <summary>
	/// Ordered from most to least severe, so a lower value means a more urgent entry; Emergency is
	/// zero and Silly is last.
	/// </summary>
	public enum LogLevel
	{
		/// Emergency (conditions like immediate shut down)
		Emergency,

		/// Alert (must be corrected immediately)
		Alert,

		/// Critical (critical conditions)
		Critical,

		/// Error (error conditions)
		Error,

		/// Warning (warning conditions)
		Warn,

		/// Notice (normal but significant conditions)
		Notice,

		/// Informational (events like status logging)
		Info,

		/// Debug (debug events)
		Debug,

		/// Verbose (more than expected, but non-pejorative, events)
		Verbose,

		/// Silly (most likely to flood the logs)
		Silly
	}
}
