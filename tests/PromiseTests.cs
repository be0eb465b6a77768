/*
 * Exercises Deferred promises run by a test context from Helpers.NewContext. Resolve and Reject
 * only settle a promise, and continuations run when the context is pumped or drained. A chain
 * ended with Done(ctx) is handed to that context, which logs any failure left uncaught. The tests
 * cover chaining and value flow, catch fan-out, When aggregation, first-outcome-wins settlement,
 * Delay and SetTimeout timing, LoopPromise repetition, blocking WaitForCompletion, and turning
 * IEnumerator coroutines into promises with Promisify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Taldavex.Logger;
using Taldavex.Promise;
using Xunit;

namespace Taldavex.Tests
{
	public class PromiseTests
	{
		[Fact]
		public void ChainSettlesInOrderOnceStepped()
		{
			var log = new List<LogData>();
			var ctx = Helpers.NewContext(log);
			var steps = new List<string>();
			var source = new Deferred<int>();

			// Trace: 1 becomes 2 and then "n2". The void Then and Finally pass "n2" on unchanged,
			// so Match takes its success branch. The throwing Then turns the chain into a failure,
			// which Catch receives with message "boom".
			source.Then(x => x + 1)
				.ThenAsync(x => Deferred<string>.Success("n" + x))
				.Then(s => steps.Add("then " + s))
				.Finally(result => steps.Add("finally " + result.RightValue))
				.Match(ex => steps.Add("fail"), s => steps.Add("match " + s))
				.Then(() => { throw new InvalidOperationException("boom"); })
				.Catch(ex => steps.Add("catch " + ex.Message))
				.Done(ctx);
			// Settling does not run continuations on the spot, so steps stays empty until the
			// context drains.
			source.Resolve(1);
			Assert.Empty(steps);

			ctx.Drain();
			Assert.Equal(new[] { "then n2", "finally n2", "match n2", "catch boom" }, steps);

			// Every catch handler sees the failure, even after another continuation.
			var failed = Deferred<int>.Failure(new Exception("twice"));
			// This Then branch does not consume the failure: both handlers given to the one Catch
			// call still receive it.
			failed.Then(x => x + 1);
			failed.Catch(ex => steps.Add("a " + ex.Message), ex => steps.Add("b " + ex.Message)).Done(ctx);
			ctx.Drain();
			// Skip(4) drops the four entries written by the first chain.
			Assert.Equal(new[] { "a twice", "b twice" }, steps.Skip(4));

			// A chain on a promise that has already run under Done still ends.
			var first = Deferred<int>.Success(5);
			first.Done(ctx);
			ctx.Drain();
			// The value 5 stored in the settled promise feeds continuations attached after it
			// already ran under Done, giving 10.
			first.Then(x => x * 2).Then(x => steps.Add("later " + x)).Done(ctx);
			ctx.Drain();
			Assert.Equal("later 10", steps.Last());
			// An empty log shows that no chain above ended with an uncaught failure; "boom" was
			// caught.
			Assert.Empty(log);
		}

		[Fact]
		public void UnhandledFailureReachesThrow()
		{
			var log = new List<LogData>();
			var ctx = Helpers.NewContext(log);

			// The failure skips the x + 1 step, and with no Catch it reaches Done, which logs it
			// at Error level.
			Deferred<int>.Failure(new Exception("lost")).Then(x => x + 1).Done(ctx);
			ctx.Drain();

			var entry = Assert.Single(log);
			Assert.Equal(LogLevel.Error, entry.mLevel);
			Assert.Contains("Unhandled Promise Exception", entry.mText);
			Assert.Contains("lost", entry.mText);
		}

		[Fact]
		public void WhenWaitsForAllAndFailsOnTheFirstFailure()
		{
			var ctx = Helpers.NewContext();
			var first = new Deferred<int>();
			var all = false;
			Exception failure = null;

			// When accepts promises of different value types and completes only once every input
			// has succeeded.
			Deferred<object>.When(first, Deferred<string>.Success("x")).Then(() => all = true).Done(ctx);
			// One failing input fails the whole When, and the failure carries that input's
			// exception.
			Deferred<object>.When(Deferred<int>.Success(1), Deferred<int>.Failure(new Exception("second"))).Catch(ex => failure = ex).Done(ctx);
			// One pump is not enough here, because the first input is still unsettled and so the
			// first When cannot finish.
			ctx.Pump();
			Assert.False(all);

			first.Resolve(1);
			ctx.Drain();
			Assert.True(all);
			Assert.Equal("second", failure.Message);
		}

		[Fact]
		public void FirstOutcomeWins()
		{
			var deferred = new Deferred<int>();
			// The first outcome is kept: the later Resolve is ignored and the promise stays
			// rejected.
			deferred.Reject(new Exception("first"));
			deferred.Resolve(2);

			Assert.True(deferred.Rejected);
		}

		[Fact]
		public void DelayHoldsCompletionAndTimeoutRejects()
		{
			var ctx = Helpers.NewContext();
			var watch = Stopwatch.StartNew();
			long elapsed = -1;
			Exception failure = null;

			// Delay holds the success back for at least 200 ms, measured from when the stopwatch
			// started.
			Deferred<int>.Success(1).Delay(TimeSpan.FromMilliseconds(200)).Then(() => elapsed = watch.ElapsedMilliseconds).Done(ctx);
			// This deferred never settles, so SetTimeout rejects it after 50 ms with an exception
			// whose message is "TimedOut".
			new Deferred<int>().SetTimeout(TimeSpan.FromMilliseconds(50)).Catch(ex => failure = ex).Done(ctx);
			ctx.Drain();

			Assert.True(elapsed >= 200, "completed after " + elapsed + " ms");
			Assert.Equal("TimedOut", failure.Message);
		}

		[Fact]
		public void LoopPromiseRunsTheGivenNumberOfTimes()
		{
			var ctx = Helpers.NewContext();
			var watch = Stopwatch.StartNew();
			var runs = new List<long>();

			// Three runs, 50 ms apart, leave two gaps, so the first and third runs are at least
			// 100 ms apart.
			ctx.LoopPromise(() => { runs.Add(watch.ElapsedMilliseconds); return Deferred<object>.Success(null); }, TimeSpan.FromMilliseconds(50), 3);
			ctx.Drain();

			Assert.Equal(3, runs.Count);
			Assert.True(runs[2] - runs[0] >= 100);
		}

		[Fact]
		public void WaitForCompletionBlocksUntilDone()
		{
			var ctx = Helpers.NewContext();
			var source = new Deferred<int>();
			var seen = 0;
			var chain = source.Then(x => { seen = x; });
			chain.Done(ctx);

			// Resolution comes from a pool thread after 50 ms. The check below shows the Then body
			// has run by the time WaitForCompletion returns.
			ThreadPool.QueueUserWorkItem(state => { Thread.Sleep(50); source.Resolve(7); });
			chain.WaitForCompletion();

			Assert.Equal(7, seen);

			// A coroutine promise that has already finished does not hold the wait.
			var finished = Count().Promisify<int>();
			finished.WaitForCompletion();
			// A second wait, started from another thread on the same finished promise, must also
			// return within five seconds.
			Assert.True(Task.Run(finished.WaitForCompletion).Wait(TimeSpan.FromSeconds(5)));
		}

		/// <summary>
		/// Yields 1, 2 and 3. Promisify&lt;int&gt; resolves with the last of these, 3.
		/// </summary>
		static IEnumerator Count()
		{
			yield return 1;
			yield return 2;
			yield return 3;
		}

		/// <summary>
		/// Yields once and then throws, so the promise built from it rejects with that exception.
		/// </summary>
		static IEnumerator Broken()
		{
			yield return 1;
			throw new InvalidOperationException("broken");
		}

		[Fact]
		public void PromisifyGivesTheLastYieldedValueOrTheThrow()
		{
			var ctx = Helpers.NewContext();
			var last = 0;
			Exception failure = null;

			Count().Promisify<int>().Then(x => { last = x; }).Done(ctx);
			Broken().Promisify().Catch(ex => failure = ex).Done(ctx);
			ctx.Drain();

			Assert.Equal(3, last);
			Assert.Equal("broken", failure.Message);
		}
	}
}
