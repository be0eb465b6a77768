/*
 * Wraps an IEnumerator in a PromisifyCoroutine, either untyped with object values or typed so that
 * yielded values are cast to T.
 */
using System.Collections;

namespace Taldavex.Promise
{
    public static class PromisifyCoroutineExtension
    {
        public static IPromise Promisify(this IEnumerator coroutine)
        {
            return new PromisifyCoroutine<object>(coroutine);
        }

        public static IPromise<T> Promisify<T>(this IEnumerator coroutine)
        {
            return new PromisifyCoroutine<T>(coroutine);
        }
    }
}
