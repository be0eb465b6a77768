using System;
using System.Collections;
using System.Collections.Generic;

namespace Taldavex.Promise
{
    public class PromisifyCoroutine<T> : Deferred<T>
    {
        IEnumerator mCoroutine;
        T mLastValue;

        public PromisifyCoroutine(IEnumerator coroutine)
            : base("Coroutine", null)
        {
            mCoroutine = coroutine;
        }

        public T CurrentValue
        {
            get { return mLastValue; }
        }
            
        /// <summary>
        /// Steps the coroutine once under Lock; returns false without stepping once completed. An
        /// exception rejects, and end of the routine resolves with the last yielded value.
        /// </summary>
        public override bool MoveNext()
        {
            lock (Lock)
            {
                if (Completed) return false;
    
                bool result = false;

                bool hasException = false;
                try{
                	result = mCoroutine.MoveNext();

				}catch(Exception ex){
					Reject(ex,null);
					hasException = true;
				}

                if (!result)
                {
                    Resolve(mLastValue, null);
                }
                else if (!hasException)
                {
                    // A value that cannot be cast to T rejects like a throw from the routine.
                    try { mLastValue = (T)mCoroutine.Current; }
                    catch (Exception ex) { Reject(ex, null); }
                }

                // Callbacks run inside the lock, only after completion.
                if (Completed) DequeueCallbacks();
                return result;
            }
        }

        public override void Reset()
        {
            mCoroutine.Reset();
        }
    }
}
