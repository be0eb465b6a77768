/*
 * Tests Either and Exceptional and the delegate helpers in FunctionalExtensions. Either holds a
 * left or a right value, and each Apply call changes only its own side. Exceptional keeps a
 * failure on the left, where ApplyRight passes it through and Or replaces it. TryRun turns a
 * throwing Func into such a failure.
 */
using System;
using System.Collections.Generic;
using Taldavex.Functional;
using Xunit;

namespace Taldavex.Tests
{
	public class FunctionalTests
	{
		[Fact]
		public void EitherAndExceptional()
		{
			var left = Either<string, int>.Left("no");
			var right = Either<string, int>.Right(2);

			Assert.Equal("left no", left.Match(l => "left " + l, r => "right " + r));
			Assert.Equal("right 2", right.Match(l => "left " + l, r => "right " + r));
			Assert.Equal("NO", left.ApplyLeft(l => l.ToUpper()).LeftValue);
			// ApplyLeft leaves a right value as it is.
			Assert.Equal(2, right.ApplyLeft(l => l.ToUpper()).RightValue);
			Assert.Equal(4, right.ApplyRight(r => r * 2).RightValue);
			Assert.True(left.ApplyRight(r => r * 2).IsLeft);
			// Swap moves the left value "no" to the right.
			Assert.False(left.Swap().IsLeft);
			Assert.Equal("no", left.Swap().RightValue);

			var failed = Exceptional<int>.Exception(new InvalidOperationException("bad"));
			var value = Exceptional<int>.Value(5);
			Assert.Equal(5, value.ThrowOrExtract());
			Assert.Equal("bad", Assert.Throws<InvalidOperationException>(() => failed.ThrowOrExtract()).Message);
			// A failure passes ApplyRight untouched.
			Assert.True(failed.ApplyRight(v => v + 1).IsLeft);
			Assert.Equal(6, value.ApplyRight(v => v + 1).ThrowOrExtract());
			// Or takes either a plain fallback value or an Exceptional, and is used only when
			// there is a failure.
			Assert.Equal(9, failed.Or(() => 9));
			Assert.Equal(5, value.Or(() => 9));
			Assert.Equal(8, failed.Or(() => Exceptional<int>.Value(8)).ThrowOrExtract());
		}

		[Fact]
		public void FunctionalExtensions()
		{
			Func<int, int, int> subtract = (a, b) => a - b;
			// Both fix the first argument: 10 - 3 = 7.
			Assert.Equal(7, subtract.Curry()(10)(3));
			Assert.Equal(7, subtract.Apply(10)(3));

			var seen = new List<string>();
			Action<string, int> record = (s, n) => seen.Add(s + n);
			record.Apply("x")(1);
			Assert.Equal(new[] { "x1" }, seen);

			Func<int, int> addOne = n => n + 1;
			Func<int, string> show = n => "#" + n;
			// addOne runs first, then show: 2 becomes 3, then "#3".
			Assert.Equal("#3", addOne.ForwardCompose(show)(2));

			var calls = 0;
			Func<int, int> counted = n => ++calls;
			// The function still runs; only its result is dropped.
			counted.IgnoreReturnValue()(0);
			Assert.Equal(1, calls);

			ICollection<int> numbers = new List<int> { 1, 2, 3 };
			Assert.Equal(new[] { "#1", "#2", "#3" }, numbers.Map(show));
			var sum = 0;
			// The Action overload runs for each element in turn: 1 + 2 + 3 = 6.
			numbers.Map(n => { sum += n; });
			Assert.Equal(6, sum);

			ICollection<Either<string, int>> mixed = new List<Either<string, int>> {
				Either<string, int>.Left("a"), Either<string, int>.Right(1), Either<string, int>.Left("b") };
			// Left and Right keep only their side, in the list's order.
			Assert.Equal(new[] { "a", "b" }, mixed.Left());
			Assert.Equal(new[] { 1 }, mixed.Right());

			Func<int> throws = () => { throw new InvalidOperationException("tried"); };
			Func<int> works = () => 4;
			// The thrown exception comes back as the left value instead of escaping.
			Assert.Equal("tried", throws.TryRun().LeftValue.Message);
			Assert.Equal(4, works.TryRun().ThrowOrExtract());
		}
	}
}
