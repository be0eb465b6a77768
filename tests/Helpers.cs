using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Example;
using Taldavex;
using Stubs;
using Taldavex.Logger;
using Taldavex.Promise;
using Xunit;

// The stand-in server is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Taldavex.Tests
{
	static class Helpers
	{
		public static readonly GameServer Server = new GameServer();

		/// <summary>
		/// The example's Context over a new folder, sending to the stand-in server; log entries go
		/// to log when given.
		/// </summary>
		public static Context NewContext(List<LogData> log = null, string serverUrl = null)
		{
			var folder = Path.Combine(Path.GetTempPath(), "taldavex-tests", Guid.NewGuid().ToString("N"));
			return new Context(folder, serverUrl ?? Server.Url, log == null ? (Action<LogData>)(entry => { }) : log.Add);
		}

		/// <summary>
		/// Steps a request's promise until its Response is in.
		/// </summary>
		public static Response<T> Call<T>(this Context ctx, IPromise<Response<T>> promise)
		{
			Response<T> response = null;
			promise.Then(reply => { response = reply; }).Done(ctx);
			ctx.PumpUntil(() => response != null);
			return response;
		}

		/// <summary>
		/// Pumps the context until done says so, failing after ten seconds.
		/// </summary>
		public static void PumpUntil(this Context ctx, Func<bool> done)
		{
			var deadline = DateTime.Now.AddSeconds(10);
			while (!done())
			{
				Assert.True(DateTime.Now < deadline, "the context did not get there in time");
				ctx.Pump();
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Pumps until every coroutine has ended.
		/// </summary>
		public static void Drain(this Context ctx)
		{
			ctx.PumpUntil(() => !ctx.Pump());
		}
	}
}
