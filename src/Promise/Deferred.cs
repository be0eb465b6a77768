/*
 * Implements a promise that is driven by polling rather than by threads. Results are stored with
 * Resolve, Reject or Complete, and callbacks queued by Finally, Then, Match, Catch and ThenAsync
 * run only when MoveNext finds the promise completed. Each chaining call builds a new child
 * promise that records this one as a master, so pumping the last promise of a chain through
 * MoveNext also pumps the earlier links before the child drains its own queue. Done hands the
 * promise to an IContext to be run and queues a final check that reports an unhandled failure
 * through that context. A shared Lock guards the callback queue, the master list and result
 * writes, and Trace walks the same master links to print frames when tracing is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Taldavex.Functional;

namespace Taldavex.Promise {
    /// <summary>
    /// The Deffered Promise Object - The core of Promises
    /// </summary>
    /// <typeparam name="T">The Type of the Detered Promise's Return Arguments</typeparam>
    public class Deferred<T> : IPromise<T> {
        /// <summary>
        /// True once a non-Success callback has run in DequeueCallbacks; cleared when a Success
        /// callback throws. Done's final check reports a failure only while this is false.
        /// </summary>
        private bool mExceptionHandled = false;
        /// <summary>
        /// The frames are captured only when tracing is on or a frame is passed in, and are read
        /// only by Trace to show where the promise was created, completed and marked done.
        /// </summary>
        private StackFrame mDoneFrame;
        private StackFrame mCompleteFrame;
        private readonly StackFrame mCreateFrame;

        private string mName;

        /// <summary>
        /// Promises this one depends on: MoveNext pumps each of them before looking at itself, and
        /// Trace prints them beneath this one.
        /// </summary>
        private readonly List<IPromise> mMasterPromises = new List<IPromise>();
        /// <summary>
        /// Delay marker read by Completed: 0 means no delay, -1 means report not completed for one
        /// check, and any other value is the tick after which the stored result counts.
        /// </summary>
        private long mEndTime = 0;
        /// <summary>
        /// MoveNext holds this while pumping masters and running callbacks.
        /// </summary>
        protected readonly object Lock = new object();

        /// <summary>
        /// Null until the first Resolve, Reject or Complete. Callbacks read it when they run, not
        /// when they are queued, so they see any rewrite made by DequeueCallbacks.
        /// </summary>
        internal Exceptional<T> mResult;
        /// <summary>
        /// Each entry carries a condition that DequeueCallbacks checks against the outcome, and the
        /// entries run in the order they were queued.
        /// </summary>
        private readonly Queue<Callback> Callbacks = new Queue<Callback>();
        /// <summary>
        /// Set by the callback that Done queues, so its check acts once; MoveNext also needs it set
        /// before it will report that iteration can stop.
        /// </summary>
        private bool mDone = false;
        private bool mIgnoreDurationThreshold = false;
        /// <summary>
        /// Absolute tick deadline checked by MoveNext; -1 means no timeout.
        /// </summary>
        private long mTimeout = -1;

        // Constructors
        public Deferred(StackFrame frame = null) : this(String.Format("Deferred<{0}>", typeof (T).Name),
                                                        frame ??
                                                        (PromiseExtensions.mPromiseTraceLevel <= 0
                                                             ? null
                                                             : new StackFrame(1, true))) {
            
        }

        /// <summary>
        /// The frame-only constructor chains here with a name such as "Deferred&lt;Int32&gt;" for T
        /// = int. A caller frame is built only when tracing is on and none was given.
        /// </summary>
        public Deferred(string name, StackFrame frame = null) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);

            mCreateFrame = frame;
            mName = name;

        }

        public string Name {
            get { return mName; }
        }

        /// <summary>
        /// Set by Done and copied down to every master on each MoveNext, so the whole chain runs in
        /// the context of the promise that Done was called on.
        /// </summary>
        public IContext CurrentContext { get; set; }

        /// <summary>
        /// The lock is re-entrant on one thread, so callbacks running inside MoveNext can add
        /// masters; MoveNext picks them up on its next call.
        /// </summary>
        public void RegisterMasterPromise(IPromise p) {
            lock (Lock) {
                mMasterPromises.Add(p);
            }
        }

        /// <summary>
        /// Both Rejected and Resolved stay false until Completed is true, so a stored result still
        /// waiting on a delay reads as neither.
        /// </summary>
        public bool Rejected {
            get { return Completed && mResult.IsLeft; }
        }
        public bool Resolved {
            get { return Completed && !mResult.IsLeft; }
        }

        public bool Completed {
            get {
                // After Delay() with no argument, one check reports not completed and then clears
                // the delay. Every call counts, including those made by Rejected, Resolved and
                // Trace.
                if(mEndTime == -1) { // If we were told to wait forever
                    mEndTime = 0;    // reset so we'll take the default and not wait forever next time
                    return false;    // Not completed
                }

                // Check the delay if there is one set then that, 
                // Otherwise check if we're done
                return mResult != null &&
                       (mEndTime == 0 || DateTime.Now.Ticks > mEndTime);
            }
        }

        /// <summary>
        /// Returns an already resolved promise that does not count as completed until the delay has
        /// passed.
        /// </summary>
        public static IPromise Delayed(TimeSpan delay) {
            return Deferred<object>.Success(null).Delay(delay);
        }

        /// <summary>
        /// The result can be stored earlier, but Completed stays false until the deadline. Until
        /// then Resolve and Reject still accept a new result, so a delayed result can be replaced.
        /// </summary>
        public IPromise Delay(TimeSpan delay) {
            mEndTime = DateTime.Now.Add(delay).Ticks;
            return this;
        }

        public IPromise Delay() {
            mEndTime = -1;
            return this;
        }

        /// <summary>
        /// The returned promise is rejected by a failing input and resolved once every input has
        /// succeeded.
        /// </summary>
        public static IPromise When(params IPromise[] promises) {
            var frame = new StackFrame(1, true);

            // With no inputs there is nothing to wait on, so an already resolved promise is
            // returned.
            if(promises.Length <= 0)
                 return Deferred<object>.Success(null, frame);

            // For Deferred inputs, callbacks run only from MoveNext, so this counts up once per
            // input before any decrement. For example, three inputs give 3, and the third success
            // brings it to 0 and resolves masterPromise.
            int count = 0;
            var masterPromise = new Deferred("When");

            foreach(var promise in promises) {
                count++;
                // Registering each input lets the returned promise pump it, so running that one
                // promise drives all the inputs.
                masterPromise.RegisterMasterPromise(promise);
                promise.Match(
                    ex => masterPromise.Reject(ex, frame),
                    () => {
                              count--;
                              if(count == 0) {
                                  masterPromise.Resolve(frame, null);
                              }
                    }
                );
            }

            return masterPromise;
        }

        public bool IgnoreDurationThreshold { get { return mIgnoreDurationThreshold; } }
        /// <summary>
        /// Every call made before the final check has run queues another check and starts another
        /// run, and the mDone test inside the check lets only the first copy act.
        /// </summary>
        public void Done(IContext ctx, float iterationPeriod = 0, string executionName = null, StackFrame frame = null, bool ignoreDurationThreshold = false) {
            mIgnoreDurationThreshold = ignoreDurationThreshold;
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            mDoneFrame = frame;
            CurrentContext = ctx;

            if(!mDone) {
                Finally(result => {
                            if(mDone) return;
                            mDone = true;
                            // The check is queued after the callbacks added before Done, so it
                            // sees their effect on the result. It throws through ctx only if no
                            // earlier non-Success callback marked the failure handled.
                            if(result.IsLeft && !mExceptionHandled)
                                ctx.Throw(new Exception("Unhandled Promise Exception " + Trace(0) + "\n", result.LeftValue));
                        });


                ctx.Run(this, iterationPeriod, executionName);

            }
        }

        /// <summary>
        /// The deadline is relative to now. For example, a 5 second timeout set at tick T gives T +
        /// 50,000,000, at 10,000,000 ticks per second.
        /// </summary>
        public IPromise SetTimeout(TimeSpan timeout) {
            mTimeout = DateTime.Now.Ticks + timeout.Ticks;
            return this;
        }

        public IPromise SetTimeout(DateTime timeout) {
            mTimeout = timeout.Ticks;
            return this;
        }

        // Iterator
        public virtual bool MoveNext() {
            // The first MoveNext after the deadline rejects the promise with "TimedOut". A promise
            // that has already completed is left alone.
            if(mTimeout != -1 && !Completed)
                if(DateTime.Now.Ticks > mTimeout)
                    Reject(new Exception("TimedOut"));

            // retVal starts as mDone and is ANDed with each master's step, then inverted on
            // return: this keeps going until done is set, and while a master's step returns false
            // before that master has completed.
            var retVal = mDone;
            lock (Lock) {
                // The count is read once, so a master added during this loop, such as an inner
                // promise registered by a ThenAsync callback, is first pumped on the next call.
                var count = mMasterPromises.Count;
                for(int i = 0; i < count; i++) {
                    var p = mMasterPromises[i];

                    // pass down our Context
                    p.CurrentContext = CurrentContext;

                    // A master counts as finished when its own MoveNext returns false or it has
                    // completed.
                    retVal &= p.MoveNext() || p.Completed;
                }

                // We are Completed once we don't have a delay set, or the delay has been passed.
                if(Completed)
                    DequeueCallbacks();
                else retVal = false;
            }

            // True asks the caller to call again. The first call that finds this completed still
            // returns true, because Done's callback sets mDone only after retVal was read. Without
            // Done, mDone stays false and this never returns false.
            return !retVal;
        }

        public virtual void Reset() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The iterator yields the promise itself.
        /// </summary>
        public object Current { get { return this; } }

        /// <summary>
        /// The caller's frame is captured whatever the trace level, so the promise is named
        /// "Success&lt;T&gt;" and points at the code that asked for it.
        /// </summary>
        public static Deferred<T> Success(T value) {
            return Success(value, new StackFrame(1, true));
        }
        private static Deferred<T> Success(T value, StackFrame frame) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);

            return new Deferred<T>(String.Format("Success<{0}>", typeof (T).Name), frame).Resolve(value, frame);
        }
        /// <summary>
        /// Returns a promise named "Failure&lt;T&gt;" that is already rejected with ex.
        /// </summary>
        public static Deferred<T> Failure(Exception ex) {
            return Failure(ex, new StackFrame(1, true));
        }
        private static Deferred<T> Failure(Exception ex, StackFrame frame) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            return new Deferred<T>(String.Format("Failure<{0}>", typeof (T).Name), frame).Reject(ex, frame);
        }

        #region IPromise Impl
        /// <summary>
        /// Gets an IPromise<T> from this Deferred that guarantees that only Promsie methods can be called on it.
        /// Useful when only returning a promise for a public method or otherwise only exposing it's immutable interface
        /// </summary>
        public IPromise<T> Promise() {
            // Returns this same instance typed as the interface, so no new object is made.
            return this;
        }

        /// <summary>
        /// Always callbacks run for either outcome, in queue order with every other callback.
        /// </summary>
        public IPromise Finally(Action callback) {
            lock (Lock) {
                Callbacks.Enqueue(new Callback(callback, Callback.Condition.Always));
            }

            return this;
        }

        public IPromise Finally(Action firstCallback, params Action[] callbacks) {
            lock(Lock) {
                Callbacks.Enqueue(new Callback(firstCallback, Callback.Condition.Always));

                foreach(var cb in callbacks)
                    Callbacks.Enqueue(new Callback(cb, Callback.Condition.Always));
            }

            return this;
        }

        /// <summary>
        /// The lambda reads mResult when it runs, so the callback gets the final result, including
        /// a failure written by an earlier Success callback that threw.
        /// </summary>
        public IPromise<T> Finally(Action<Exceptional<T>> callback) {
            lock (Lock) {
                Callbacks.Enqueue(new Callback(() => callback(mResult), Callback.Condition.Always));
            }

            return this;
        }

        public IPromise<T> Finally(Action<Exceptional<T>> firstCallback, params Action<Exceptional<T>>[] callbacks) {
            lock(Lock) {
                Callbacks.Enqueue(new Callback(() => firstCallback(mResult), Callback.Condition.Always));

                foreach(var cb in callbacks) {
                    // The loop variable is copied into a local before the lambda captures it.
                    Action<Exceptional<T>> cb1 = cb;
                    Callbacks.Enqueue(new Callback(() => cb1(mResult), Callback.Condition.Always));
                }
            }

            return this;
        }

        /// <summary>
        /// Core of chaining: the returned Deferred&lt;U&gt; is completed with whatever the callback
        /// returns once this promise's callbacks run.
        /// </summary>
        public IPromise<U> Finally<U>(Func<Exceptional<T>, Exceptional<U>> callback) {
            return Finally(callback, new StackFrame(1, true));
        }
        private IPromise<U> Finally<U>(Func<Exceptional<T>, Exceptional<U>> callback, StackFrame frame) { 
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            // For this promise named "Deferred<Int32>" and U = string, the child is named
            // "Deferred<Int32>.Finally<String>".
            var retVal = new Deferred<U>(String.Format("{0}.Finally<{1}>", Name, typeof (U).Name), frame);

            Action<Exceptional<T>> wrapped = result => {
                Exceptional<U> v;
                // A throwing callback becomes a failed Exceptional<U>, so the exception goes to
                // the child instead of out of MoveNext.
                try {
                    v = callback(result);
                } catch (Exception e) {
                    v = Exceptional<U>.Exception(e);
                    mExceptionHandled = false;
                }
                retVal.Complete(v, frame);
            };

            Finally(wrapped);

            // Makes the child pump this promise. Without it, running only the child would never
            // complete this promise, and the wrapper would never run.
            retVal.RegisterMasterPromise(this);

            return retVal;
        }

        /// <summary>
        /// Success callbacks are skipped when the promise failed. If one throws, DequeueCallbacks
        /// replaces the result with that exception.
        /// </summary>
        public IPromise Then(params Action[] callbacks) {
            lock (Lock) {
                foreach(var callback in callbacks) {
                    Callbacks.Enqueue(new Callback(callback, Callback.Condition.Success));
                }
            }

            return this;
        }

        public IPromise<U> Then<U>(Func<T, U> callback) {
            return Then(callback, new StackFrame(1, true));
        }
        public IPromise<U> Then<U>(Func<T, U> callback, StackFrame frame) {
            // The callback is applied through ApplyRight on the Exceptional. Finally<U> then
            // delivers the outcome, and its wrapper turns an exception thrown here into a failed
            // U.
            Func<Exceptional<T>, Exceptional<U>> wrapped = exceptional => exceptional.ApplyRight(callback);

            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            return Finally(wrapped, frame);
        }

        /// <summary>
        /// Waits first for this promise and then for the promise the callback returns, and gives
        /// that inner result to the returned promise.
        /// </summary>
        public IPromise<U> ThenAsync<U>(Func<T, IPromise<U>> callback) {
            return ThenAsync(callback, PromiseExtensions.mPromiseTraceLevel <= 0 ? null : new StackFrame(1, true));
        }
        private IPromise<U> ThenAsync<U>(Func<T, IPromise<U>> callback, StackFrame frame) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            var d = new Deferred<U>(String.Format("{0}.ThenAsync<{1}>", Name, typeof (U).Name), frame);

            // A failure of this promise and a failure of the inner promise both reject d, with the
            // same frame.
            Action<Exception> reject = e => d.Reject(e, frame);
            Action<U> resolve = r => d.Resolve(r, frame);

            Action<T> then = r => {
                Func<IPromise<U>> another = () => callback(r);

                // TryRun's outcome is matched: its exception arm rejects d, and its value arm adds
                // the returned promise as a master of d, so d's MoveNext drives it.
                FunctionalExtensions.TryRun(another).Match(
                    reject,
                    p => d.RegisterMasterPromise(p.Match(reject, resolve))
                );
            };

            // Match returns this promise, so d depends on it and pumping d pumps this.
            IPromise masterPromise = Match(reject, then);
            d.RegisterMasterPromise(masterPromise);

            return d;
        }


        /// <summary>
        /// Follows the same flow as ThenAsync&lt;U&gt;, but d is a Deferred&lt;object&gt; resolved
        /// with null once the inner promise succeeds.
        /// </summary>
        public IPromise ThenAsync(Func<T, IPromise> callback) {
            return ThenAsync(callback, new StackFrame(1, true));
        }
        private IPromise ThenAsync(Func<T, IPromise> callback, StackFrame frame) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            var d = new Deferred<object>(String.Format("{0}.ThenAsync", Name), frame);

            Action<Exception> reject = e => d.Reject(e, frame);

            Action<T> then = r => {
                // get our callback
                Func<IPromise> another = () => callback(r);

                // run it
                FunctionalExtensions.TryRun(another).Match(
                    reject,
                    p => d.RegisterMasterPromise(p.Match(reject, () => d.Resolve(null, frame)))
                );
            };

            IPromise masterPromise = Match(reject, then);
            d.RegisterMasterPromise(masterPromise);

            return d;
        }

        public IPromise ThenAsync(Func<IPromise> callback) {
            return ThenAsync(callback, new StackFrame(1, true));
        }
        private IPromise ThenAsync(Func<IPromise> callback, StackFrame frame) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            var d = new Deferred<object>(String.Format("{0}.ThenAsync", Name), frame);

            Action<Exception> reject = e => d.Reject(e, frame);

            // The callback ignores this promise's value; the parameterless Match adapts the
            // success handler.
            IPromise masterPromise = Match(reject, () => {
                FunctionalExtensions.TryRun(callback).Match(
                    reject,
                    p => d.RegisterMasterPromise(p.Match(reject, () => d.Resolve(null, frame)))
                );
            });
            d.RegisterMasterPromise(masterPromise);

            return d;
        }

        public IPromise<V> ThenAsync<V>(Func<IPromise<V>> callback) {
            return ThenAsync(callback, PromiseExtensions.mPromiseTraceLevel <= 0 ? null : new StackFrame(1, true));
        }
        private IPromise<V> ThenAsync<V>(Func<IPromise<V>> callback, StackFrame frame) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            // Named, for example, "Deferred<Int32>.ThenAsync<String>"; d takes the inner promise's
            // value once it succeeds.
            var d = new Deferred<V>(String.Format("{0}.ThenAsync<{1}>", Name, typeof (V).Name), frame);
            Action<Exception> reject = e => d.Reject(e, frame);

            Action<T> then =
                r => FunctionalExtensions.TryRun(callback).Match(
                    reject,
                    p => d.RegisterMasterPromise(p.Match(reject, val => d.Resolve(val, frame)))
                    );

            IPromise masterPromise = Match(
                ex => d.Reject(ex, frame),
                then
            );
            d.RegisterMasterPromise(masterPromise);

            return d;
        }

        public IPromise Match(Action<Exception> onFail, Action onSuccess) {
            // The value is discarded so a parameterless handler can be used.
            return Match(onFail, (T ignoredResult) => onSuccess());
        }
        public IPromise Match(Action<Exception> onFail, Action<T> onSuccess) {
            // Queues an Always callback that hands the stored result to the matching handler, then
            // returns this promise.
            return Finally(either => either.Match(onFail, onSuccess));
        }

        /// <summary>
        /// Unlike Then&lt;U&gt;, these callbacks return the same promise, so they cannot pass on a
        /// new value; a throw still rewrites the result.
        /// </summary>
        public IPromise<T> Then(params Action<T>[] callbacks) {
            lock(Lock) {
                foreach(var cb in callbacks) {
                    Action<T> cb1 = cb;
                    Callbacks.Enqueue(
                        new Callback(
                            () => cb1(mResult.RightValue), // Use the mResult object to pick the exact version that was set
                            Callback.Condition.Success
                            )
                        );
                }
            }

            return this;
        }

        private static string FormatFrame(StackFrame sf) {
            // Output has the form "at file:line:column :: method", and a null frame gives an empty
            // string.
            if(sf == null) return "";
            return String.Format("at {1}:{2}:{3} :: {0}", sf.GetMethod(), sf.GetFileName(), sf.GetFileLineNumber(), sf.GetFileColumnNumber());
        }

        /// <summary>
        /// Builds a text tree of this promise and its masters, indented by depth i. Level 0 gives
        /// nothing, level 1 hides resolved promises, level 3 adds creation frames and indentation,
        /// and level 4 and above add names.
        /// </summary>
        public string Trace(int i = 0) {
            int traceLevel = PromiseExtensions.mPromiseTraceLevel;
            if(traceLevel == 0)
                return "";

            // Eat successfull promises chains on release
            if(traceLevel == 1 && this.mResult != null && !mResult.IsLeft)
                return "";

            string trace = "";
            String n = "\n";
            // For example, at level 3 with i = 2, n becomes "\n│ │ ", so each line of this promise
            // sits two bars in.
            if(traceLevel > 2) {
                for(int level = 0; level < i; level++)
                    n += "│ ";

                if(traceLevel > 3)
                    trace += n + Name;

                trace += n + "├─ Created " + FormatFrame(mCreateFrame);
            }



            foreach(IPromise p in this.mMasterPromises) {
                trace += p.Trace(i + 1);
            }
            // An unfinished promise ends with "In Progress" and shows no result frames.
            if(!Completed)
                return trace + n + "└─ In Progress";
                 

            string result = mResult.IsLeft ? "✗ Failed" : "Succeeded";

            if(traceLevel > 2) {
                trace += n + "└─ "+ result +" " + FormatFrame(mCompleteFrame);
                if(mDoneFrame != null)
                    trace += n + "• Done " + FormatFrame(mDoneFrame);
            }
            else {
                trace += n + "├─  "+ result +" " + FormatFrame(mCompleteFrame);
                if(mDoneFrame != null)
                    trace += n + "└ Done " + FormatFrame(mDoneFrame);
            }

            return trace;
        }

        public IPromise Catch() {
            var frame = new StackFrame(1, true);
            var retVal = new Deferred(String.Format("{0}.Catch", Name));

            // This runs as an Always callback, so this promise's failure is marked handled once it
            // returns, and retVal is completed with a success whatever the outcome.
            Finally((result) => {
                        Exceptional<System.Object> val;
                        try {
                            val = Exceptional<object>.Value(null);
                        }
                        catch (ExecutionEngineException e) {
                            throw new Exception(Trace(0), e);
                        }
                        catch (Exception e) {
                            val = Exceptional<object>.Exception(e);
                            mExceptionHandled = false;
                        }
                                           retVal.Complete(val, frame);
                    });

            retVal.RegisterMasterPromise(this);
            return retVal;
        }

        /// <summary>
        /// Each callback is queued as its own Always handler, and each one is given this promise's
        /// failure. With no callbacks, nothing is queued and nothing here completes retVal.
        /// </summary>
        public IPromise Catch(params Action<Exception>[] callbacks) {
            var frame = new StackFrame(1, true);
            var callbackList = new List<Action<Exception>>(callbacks.Length + 1);
            callbackList.AddRange(callbacks);
            var retVal = new Deferred(String.Format("{0}.Catch", Name));

            // Counts down so that last is true only for the final callback. For example, two
            // callbacks give c = 1 (not last) and then c = 0 (last).
            int c = callbackList.Count;

            foreach(Action<Exception> cb in callbackList) {
                --c;

                var last = c == 0;

                Action<Exceptional<T>> catchHandler = (result) => {
                                                     Exceptional<System.Object> val;
                                                     try {
                                                         // Every handler sees the failure, whatever callbacks
                                                         // ran before it.
                                                         if(mResult.IsLeft)
                                                            cb(result.LeftValue);

                                                         val = Exceptional<object>.Value(null);
                                                     }
                                                     catch (ExecutionEngineException e) {
                                                         throw new Exception(Trace(0), e);
                                                     }
                                                     catch (Exception e) {
                                                         val = Exceptional<object>.Exception(e);
                                                         mExceptionHandled = false;
                                                     }
                                                     // retVal takes its outcome from the last callback
                                                     // only: a success, or a failure if that callback
                                                     // threw.
                                                     if(last)
                                                         retVal.Complete(val, frame);
                                                 };

                Finally(catchHandler);
            }

            retVal.RegisterMasterPromise(this);
            return retVal;
        }


        /// <summary>
        /// The first result stored while the promise is not Completed wins, and later Reject,
        /// Resolve or Complete calls return without change. During a pending delay, Completed is
        /// false, so a new call still replaces the stored result.
        /// </summary>
        public Deferred<T> Reject(Exception ex, StackFrame frame = null) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            lock (Lock) {
                if(Completed) return this;
                mCompleteFrame = frame;
                mResult = Exceptional<T>.Exception(ex);
            }

            return this;
        }

        /// <summary>
        /// Resolves with default(T), for example 0 for int or null for a reference type; a frame is
        /// captured only when tracing is on.
        /// </summary>
        public IPromise Resolve() {
            lock (Lock) {
                if(Completed) return this;
                mCompleteFrame = PromiseExtensions.mPromiseTraceLevel <= 0 ? null : new StackFrame(1, true);
                mResult = Exceptional<T>.Value(default(T));
            }

            return this;
        }
        public Deferred<T> Resolve(T arg, StackFrame frame = null) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            lock (Lock) {
                if(Completed) return this;
                mCompleteFrame = frame;
                mResult = Exceptional<T>.Value(arg);
            }

            return this;
        }

        /// <summary>
        /// Routes a ready-made Exceptional to Reject or Resolve, so the same first-wins rule
        /// applies.
        /// </summary>
        public Deferred<T> Complete(Exceptional<T> result, StackFrame frame = null) {
            if(PromiseExtensions.mPromiseTraceLevel > 0 && frame == null)
                frame = new StackFrame(1, true);
            result.Match(
                a => Reject(a, frame),
                a => Resolve(a, frame));

            return this;
        }

        /// <summary>
        /// MoveNext calls this under the lock once Completed is true. It runs every queued callback
        /// in order and then empties the queue, so no callback runs twice.
        /// </summary>
        protected void DequeueCallbacks() {
            foreach(var o in Callbacks) {
                    bool ignore = false;
                    // Fail callbacks are skipped on success and Success callbacks on failure;
                    // Always callbacks are not skipped by either test.
                    ignore |= o.Cond == Callback.Condition.Fail && !mResult.IsLeft;
                    ignore |= o.Cond == Callback.Condition.Success && mResult.IsLeft;
                    if(ignore) continue;
                    // Wrap the cb all back up in an exceptional
                    if(o.Cond == Callback.Condition.Success) {
                        try {
                            // Try running our callback
                            o.F();
                        }
                        catch (Exception e) {
                            // Rewrite the result
                            mResult = Exceptional<T>.Exception(e);
                            SetExceptionUnhandled();
                        }
                    } else {
                        o.F();
                        // A non-Success callback that returns normally counts as handling a
                        // failure and silences Done's report, unless a later Success callback
                        // throws and clears the flag.
                        mExceptionHandled = true;
                    }
            }
            Callbacks.Clear();
        }

        #endregion

        /// <summary>
        /// Clears the handled flag so that Done's final check reports the current failure.
        /// </summary>
        internal void SetExceptionUnhandled() {
            mExceptionHandled = false;
        }
    }
}
