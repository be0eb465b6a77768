/*
 * Boolean whose read-and-replace is done under a lock.
 */
namespace Taldavex
{
    public class AtomicBoolean
    {
        readonly object Lock = new object();

        public bool Value { get; private set; }

        /// <summary>
        /// Swaps in newValue and returns the prior value within one lock.
        /// </summary>
        public bool GetSet(bool newValue)
        {
            bool res;

            lock (Lock)
            {
                res = Value;
                Value = newValue;
            }

            return res;
        }

        public AtomicBoolean(bool value)
        {
            Value = value;
        }
    }
}
