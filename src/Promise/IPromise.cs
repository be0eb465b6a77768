using System;
using System.Collections;
using System.Diagnostics;

using Taldavex.Functional;

namespace Taldavex.Promise
{
	/// <summary>
	/// Represents a Promise of code execution.
	/// It may be reified or may be an unbound operation.
	/// </summary>
	public interface IPromise : IEnumerator
    {
		/// <summary>
		/// Readable description of this promise; the number is passed on as the starting depth.
		/// </summary>
		string Trace(int i=0);
		string Name { get; }
		IContext CurrentContext { get; set;}

		/// <summary>
		/// Evaluates the promise and returns whether it still needs stepping.
		/// </summary>
		/// <returns>False once the Promise has finished, true while it still runs.</returns>
		/// <example>Used for Yield Instructions i.e. "yield return p;".</example>
        new bool MoveNext();

		/// <summary>
		/// The method called when the promise resolves successfully, allowing the creation of a pipe line of promises in stead of nesting them.
		/// </summary>
		/// <returns>The next promise in the line.</returns>
		/// <param name="callbacks">Resolved successfully.</param>
		IPromise Then(params Action [] callbacks);
		/// <summary>
		/// The callback returns the next promise, and the result finishes only when that promise
		/// does.
		/// </summary>
		IPromise ThenAsync(Func<IPromise> callback);
		IPromise<T> ThenAsync<T>(Func<IPromise<T>> callback);

        IPromise Catch();
		IPromise Catch(params Action<Exception>[] callbacks);

		IPromise Finally(Action callback);
		IPromise Finally(Action firstCallback, params Action[] callbacks);

		IPromise Match(Action<Exception> onFail, Action onSuccess);

		/// <summary>
		/// Starts running the promise under the context given; the period sets how often it is
		/// checked.
		/// </summary>
		void Done(IContext ctx,
		          float iterationPeriod = 0,
		          string executionName=null,
		          StackFrame frame=null,
		          bool ignoreDurationThreshold = false);

		bool Rejected { get; }
		bool Resolved { get; }
		bool Completed { get; }

		/// <summary>
		/// Without an argument, the wait length is left to the implementation.
		/// </summary>
		IPromise Delay(TimeSpan delay);
		IPromise Delay();
		IPromise SetTimeout(TimeSpan timeout);
		IPromise SetTimeout(DateTime timeout);
		bool IgnoreDurationThreshold { get; }
	}

	public interface IPromise<T> : IPromise
	{
		/// <summary>
		/// Maps the resolved value to a new type, so steps can be chained without nesting.
		/// </summary>
		IPromise<U> Then<U>(Func<T, U> callback);
		IPromise<T> Then(params Action<T> [] callbacks);
		IPromise<U> ThenAsync<U>(Func<T, IPromise<U>> callback);
		IPromise ThenAsync(Func<T, Promise.IPromise> callback);

		IPromise<T> Finally(Action<Exceptional<T>> callback);
		IPromise<T> Finally(Action<Exceptional<T>> firstCallback, params Action<Exceptional<T>>[] callbacks);

		/// <summary>
		/// Runs on success or failure alike and can turn either outcome into a new result, which
		/// may itself succeed or fail.
		/// </summary>
		IPromise<U> Finally<U>(Func<Exceptional<T>, Exceptional<U>> callback);

		IPromise Match(Action<Exception> onFail, Action<T> onSuccess);
	}
}
