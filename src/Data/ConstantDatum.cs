using System;

namespace Taldavex.Data
{
    /// <summary>
    /// A fixed value; any Set throws.
    /// </summary>
    public class ConstantDatum<Type> : Datum<Type>
    {
        private readonly Type InternalValue;

        public ConstantDatum(Type value)
        {
            InternalValue = value;
        }

        public override Type Get()
        {
            return InternalValue;
        }

        protected override void InternalSet(Type newValue)
        {
            throw new NotImplementedException();
        }
    }
}
