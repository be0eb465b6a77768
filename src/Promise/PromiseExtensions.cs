/*
 * Promise helpers: a settable trace level kept as an int, a delayed repeating loop over a
 * promise-producing function, and a blocking wait.
 */
using System;
using System.Threading;

namespace Taldavex.Promise
{
    public static class PromiseExtensions
    {
        public enum PromiseTraceLevels
        {
            None,
            Error,
            Flat,
            Flow,
            All
        }

        public static PromiseTraceLevels PromiseTraceLevel
        {
            set { mPromiseTraceLevel = (int)value; }
        }

        public static int mPromiseTraceLevel = (int)PromiseTraceLevels.None;

        public static void LoopPromise( this Taldavex.IContext ctx, Func<IPromise> func, TimeSpan delayBetweenIterations, int maxIterations = -1) {
            // Zero stops the loop, and a negative count passes through unchanged so it repeats
            // without limit; for example, 3 runs func three times (3, 2, 1, then 0).
            if (maxIterations == 0) return;
            func().Delay(delayBetweenIterations).Then(() => ctx.LoopPromise(func, delayBetweenIterations, maxIterations < 0 ? maxIterations : maxIterations - 1)).Done(ctx, 0f, "loopPromise", null, true);
        }

        public static void WaitForCompletion(this Taldavex.Promise.IPromise promise) {
            // Blocks the calling thread, stepping MoveNext about every 1 ms until it returns
            // false.
            while (promise.MoveNext()) {
                Thread.Sleep(1);
            }
        }
    }
}
