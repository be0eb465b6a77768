/*
 * Shared read-only datums for the int bounds, zero and the empty string; setting any of them
 * throws.
 */
using System;

namespace Taldavex.Data
{
    public static class Constants
    {
        public static readonly Datum<Int32> IntMax = new ConstantDatum<Int32>(Int32.MaxValue);
        public static readonly Datum<Int32> IntMin = new ConstantDatum<Int32>(Int32.MinValue);
        public static readonly Datum<Int32> IntZero = new ConstantDatum<Int32>(0);

        public static readonly Datum<string> EmptyString = new ConstantDatum<string>("");
    }
}
