using System;

namespace Taldavex.Functional {
	/// <summary>
	/// Representation of a value that is either TLeft or TRight
	/// Use to represent separate values with equal weight
	/// </summary>
	public class Either<TLeft, TRight>
	{
		#region Fields/Properties
		/// <summary>
		/// Only the side named by IsLeft is meaningful; the other holds default. Exceptional keeps
		/// its exception on the left side.
		/// </summary>
		public readonly bool IsLeft;
		public readonly TLeft LeftValue = default(TLeft);
		public readonly TRight RightValue = default(TRight);
		#endregion

		#region Constructor
		/// <summary>
		/// Instances come only through Left, Right or the internal constructor, so IsLeft is always
		/// set on purpose.
		/// </summary>
		private Either() { }

		internal Either(bool isLeft, TLeft leftValue, TRight rightValue) {
			IsLeft = isLeft;
			LeftValue = leftValue;
			RightValue = rightValue;
		}

		#endregion

		public static Either<TLeft, TRight> Left(TLeft value) {
			return new Either<TLeft, TRight>(true, value, default(TRight));
		}

		public static Either<TLeft, TRight> Right(TRight value) {
			return new Either<TLeft, TRight>(false, default(TLeft), value);
		}

		/// <summary>
		/// Applies one of the two given functions to this Either, depending on its state.
		/// Call ifLeft if the state of this is Left or ifRight if the state of this is
		/// Right.  Call for output and have output handled by one of the two given
		/// functions (depending upon which is called).
		/// </summary>
		/// <param name="ifLeft">The function to apply for processing this if it is of
		/// state Left.</param>
		/// <param name="ifRight"></param>
		/// <typeparam name="U">The 1st type parameter.</typeparam>
		public U Match<U>(Func<TLeft, U> ifLeft, Func<TRight, U> ifRight) {
			// Only the selected function runs, and anything it throws reaches the caller.
			return IsLeft ? ifLeft(LeftValue) : ifRight(RightValue);
		}

		public void Match(Action<TLeft> ifLeft, Action<TRight> ifRight) {
			if (IsLeft) ifLeft(LeftValue); else ifRight(RightValue);
		}

		/// <summary>
		/// Returns the result of applying the given function handler to the 
		/// left value of this Either if this is a Left (else return the right value
		/// of this Either).
		/// </summary>
		/// <returns>The result of applying handler to a left result of this; or if this is
		/// a right result - an equivalent Right result of this.</returns>
		/// <param name="handler">The function(handler) to apply to this if this is a
		/// Left result otherwise not to be applied.</param>
		/// <typeparam name="U">The 1st type parameter.</typeparam>
		public Either<U, TRight> ApplyLeft<U>(Func<TLeft, U> handler) {
			return IsLeft ? Either<U, TRight>.Left(handler(LeftValue)) : Either<U, TRight>.Right(RightValue);
		}

		/// <summary>
		/// Returns the result of applying the given function handler to the 
		/// right value of this Either if this is a Right (else return the left value
		/// of this Either).
		/// </summary>
		/// <returns>The result of applying handler to a right result of this; or if this is
		/// a left result - an equivalent Left result of this.</returns>
		/// <param name="handler">The function(handler) to apply to this if this is a
		/// Right result otherwise not to be applied.</param>
		/// <typeparam name="U">The 1st type parameter.</typeparam>
		public Either<TLeft, U> ApplyRight<U>(Func<TRight, U> handler) {
			// A Left passes through unchanged and the handler is never called.
			return IsLeft ? Either<TLeft, U>.Left(LeftValue) : Either<TLeft, U>.Right(handler(RightValue));
		}

		public Either<TRight, TLeft> Swap() {
			return IsLeft ? Either<TRight, TLeft>.Right(LeftValue) : Either<TRight, TLeft>.Left(RightValue);
		}
	}

	/// <summary>
	/// <para>Either TRight or an exception</para>
	/// Wrap potentially excepting result
	/// </summary>
	public class Exceptional<TRight> : Either<Exception, TRight>
	{
		#region Constructors
		internal Exceptional(bool isLeft, Exception ex, TRight value) : base(isLeft, ex, value) {}
		#endregion

		public new static Exceptional<TRight> Exception(Exception ex) {
			return new Exceptional<TRight>(true, ex, default(TRight));
		}

		public new static Exceptional<TRight> Value(TRight value) {
			return new Exceptional<TRight>(false, null, value);
		}

		/// <summary>
		/// This hides the base ApplyRight so chained calls stay Exceptional. It is not virtual, so
		/// a call through an Either reference gets the base version. Exceptions thrown by the
		/// handler are not captured.
		/// </summary>
		public new Exceptional<U> ApplyRight<U>(Func<TRight, U> handler) {
			return IsLeft ? Exceptional<U>.Exception(LeftValue) : Exceptional<U>.Value(handler(RightValue));
		}

		public TRight ThrowOrExtract() {
			// Throwing the stored exception object resets its stack trace to this point.
			if (IsLeft) throw LeftValue;
			return RightValue;
		}

		public Exceptional<TRight> Or(Func<Exceptional<TRight>> handler) {
			// The handler runs only on failure, and the original exception is dropped.
			return IsLeft ? handler() : this;
		}

		public TRight Or(Func<TRight> handler) {
			return IsLeft ? handler() : RightValue;
		}
	}
}
