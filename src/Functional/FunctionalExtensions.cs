using System;
using System.Collections.Generic;

namespace Taldavex.Functional {
	public static class FunctionalExtensions {
		/// <summary>
		/// Curries a function of two parameters.
		/// </summary>
		/// <returns>
		/// A new function that takes the first parameter and returns a function
		/// that takes the second parameter
		/// </returns>
		public static Func<T1, Func<T2, TResult>> Curry<T1, T2, TResult>(this Func<T1, T2, TResult> func) {
			// The function is not invoked until both arguments have been supplied.
			return p1 => p2 => func(p1, p2);
		}

		/// <summary>
		/// Applies a parameter to a function, reducing its arity by 1.
		/// </summary>
		/// <returns>
		/// A new function that takes one less parameter.
		/// </returns>
		public static Action<TArg2> Apply<TArg1, TArg2>(this Action<TArg1, TArg2> action, TArg1 arg1) {
			// The first argument is bound when Apply is called. For reference types, the callee
			// sees that object's later changes.
			return arg2 => action(arg1, arg2);
		}

		/// <summary>
		/// Applies a parameter to a function, reducing its arity by 1.
		/// </summary>
		/// <returns>
		/// A new function that takes one less parameter.
		/// </returns>
		public static Func<TArg2, TResult> Apply<TArg1, TArg2, TResult>(this Func<TArg1, TArg2, TResult> func, TArg1 arg1) {
			return arg2 => func(arg1, arg2);
		}

		/// <summary>
		/// Compose one function with another
		/// </summary>
		/// <returns>
		/// A combined function
		/// </returns>
		public static Func<TSource, TResult> ForwardCompose<TSource, TIntermediate, TResult>(this Func<TSource, TIntermediate> func1, Func<TIntermediate, TResult> func2) {
			// func1 runs first, and its result becomes the input of func2.
			return source => func2(func1(source));
		}

		/// <summary>
		/// Converts a Function into an Action that discards the function's return value.
		/// </summary>
		/// <returns>
		/// An Action that discards the function's return value.
		/// </returns>
		public static Action<T> IgnoreReturnValue<T, TResult>(this Func<T, TResult> func) {
			// func still runs in full; only its result is dropped.
			return args => func(args);
		}

		public static void Map<T>(this ICollection<T> c, Action<T> f) {
			// Runs immediately over c. For standard collections, changing c inside f throws
			// InvalidOperationException.
			foreach(var item in c) f(item);
		}

		public static ICollection<V> Map<T, V>(this ICollection<T> c, Func<T, V> f) {
			// Runs immediately, not lazily. Output order follows the enumeration order of c.
			var retval = new List<V>(c.Count);
			foreach(var item in c) retval.Add(f(item));
			return retval;
		}

		/// <summary>
		/// Collects the left values in order and drops every right.
		/// </summary>
		public static ICollection<L> Left<L, R>(this ICollection<Either<L, R>> c) {
			var output = new List<L>();

			c.Map(
				either => {
					if (either.IsLeft) output.Add(either.LeftValue);
				}
			);

			return output;
		}

		public static ICollection<R> Right<L, R>(this ICollection<Either<L, R>> c) {
			var output = new List<R>();

			c.Map(
				either => {
					if (!either.IsLeft) output.Add(either.RightValue);
				}
			);

			return output;
		}

		/// <summary>
		/// Only exceptions thrown by f are captured; they come back as the left value.
		/// </summary>
		public static Exceptional<T> TryRun<T>(this Func<T> f) {
			try {
				return Exceptional<T>.Value(f());
			}
			catch(Exception ex) {
				return Exceptional<T>.Exception(ex);
			}
		}
	}
}
