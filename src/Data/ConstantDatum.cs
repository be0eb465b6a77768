/*
 * Read-only datum returning the value given at construction; any Set throws
 * NotImplementedException.
 */
using System;

namespace Taldavex.Data
{
    public class ConstantDatum<T> : Datum<T>
    {
        private readonly T InternalValue;

        public ConstantDatum(T value)
        {
            InternalValue = value;
        }

        public override T Get()
        {
            return InternalValue;
        }

        protected override void InternalSet(T newValue)
        {
            throw new NotImplementedException();
        }
    }
}
