/*
 * Supplies the services the library asks of a game: a logger, an HTTP web handler, two file caches
 * under one data folder, and a coroutine scheduler. Run queues coroutines under a lock, and Pump
 * takes a snapshot of the queue. Pump steps each coroutine that is due with MoveNext, sets its
 * next due time one period later, and drops it once it ends. Nothing queued moves, web requests
 * included, unless the host keeps calling Pump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Taldavex;
using Taldavex.Logger;

namespace Example
{
	/// <summary>
	/// The caller's part: the services a game hands to the library. Run keeps the coroutines and
	/// Pump steps each one, honouring its period, until it ends.
	/// </summary>
	public class Context : IContext
	{
		/// <summary>
		/// One scheduled coroutine. Next starts at 0, so a new coroutine steps on the first Pump
		/// after it is queued.
		/// </summary>
		private class Routine
		{
			public IEnumerator Coroutine;
			/// <summary>
			/// Ticks between steps; zero means it steps on every Pump.
			/// </summary>
			public long Period;
			public long Next;
		}

		private readonly List<Routine> Routines = new List<Routine>();
		private readonly string DataFolder;

		public Context(string dataFolder, string serverUrl, Action<LogData> writer = null)
		{
			DataFolder = dataFolder;
			// With no writer given, each entry goes to the console as time, level, calling method
			// and text.
			Logger = new LoggerAdapter(writer ?? (log => Console.WriteLine("{0:HH:mm:ss} {1} {2}: {3}", log.mTime, log.mLevel, log.mDebug.mMethod, log.mText)));
			WebHandler = new HttpWebHandler(serverUrl);
			LocalCache = new FileCache(GetAbsolutePath("local"));
			PersistentCache = new FileCache(GetAbsolutePath("persistent"), true);
		}

		public LoggerAdapter Logger { get; private set; }
		public IWebHandler WebHandler { get; private set; }
		public AsyncDataEntityCache PersistentCache { get; private set; }
		public SyncDataEntityCache LocalCache { get; private set; }

		public string DeviceIdentifier { get { return "example-device-0001"; } }
		public string EncryptionKey { get { return "example-encryption-key"; } }

		/// <summary>
		/// Both cache folders, "local" and "persistent", come from here as subfolders of
		/// DataFolder.
		/// </summary>
		public string GetAbsolutePath(string relativePath)
		{
			return Path.Combine(DataFolder, relativePath);
		}

		public void Run(IEnumerator co, float waitForSeconds = 0, string executionName = null)
		{
			// The wait becomes a tick period, so 0.5 seconds gives 5,000,000 ticks; executionName
			// is not used.
			lock (Routines)
				Routines.Add(new Routine { Coroutine = co, Period = TimeSpan.FromSeconds(waitForSeconds).Ticks });
		}

		public bool Throw(Exception ex)
		{
			Logger.Exception(ex);
			return true;
		}

		/// <summary>
		/// Steps every coroutine that is due once; returns whether any are left.
		/// </summary>
		public bool Pump()
		{
			// A copy is stepped, so a coroutine may call Run during its own step without changing
			// the list being enumerated; the new one waits for the next Pump.
			Routine[] routines;
			lock (Routines)
				routines = Routines.ToArray();

			foreach (var routine in routines)
			{
				long now = DateTime.Now.Ticks;
				if (now < routine.Next)
					continue;

				// Next is set before the step, so the period counts from the start of this step
				// and not its end.
				routine.Next = now + routine.Period;
				if (!routine.Coroutine.MoveNext())
					lock (Routines)
						Routines.Remove(routine);
			}

			// Coroutines added during this pass count, so the caller keeps pumping until they end
			// too.
			lock (Routines)
				return Routines.Count > 0;
		}
	}
}
