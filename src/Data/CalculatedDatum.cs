/*
 * Datum that forwards reads and writes to supplied delegates and holds no value of its own.
 */
using System;

namespace Taldavex.Data
{
    public class CalculatedDatum<T> : Datum<T>
    {
        private readonly Func<T> Getter;
        private readonly Action<T> Setter;

        public CalculatedDatum(Func<T> getter, Action<T> setter = null)
        {
            Getter = getter;
            Setter = setter;
        }
   
        /// <summary>
        /// Calls the getter on every read; nothing is cached here.
        /// </summary>
        public override T Get()
        {
            return Getter();
        }

        protected override void InternalSet(T newValue)
        {
            // Without a setter, any Set throws NotImplementedException.
            if (Setter != null)
                Setter(newValue);
            else
                throw new NotImplementedException();
        }
    }
}
