/*
 * Int datum that refills by a fixed amount per elapsed interval up to a cap, tracking the last
 * refill time in ticks. Update must be called to apply regeneration; reads alone do not change the
 * value.
 */
using System;

namespace Taldavex.Data
{
    public class RegeneratedInt : CalculatedDatum<int>
    {
        public readonly Datum<long> LastUpdate;
        public readonly Datum<int> RegenCap;
        public readonly Datum<long> RegenDelay;
        public readonly Datum<int> RegenAmount;

        public delegate void RegenEventHandler(int amount);
        protected RegenEventHandler mOnRegen = amount => { };
        
        public event RegenEventHandler OnRegen
        {
            add { mOnRegen += value; }
            remove { mOnRegen -= value; }
        }

        public RegeneratedInt(Datum<long> regenDelayTicks, Datum<int> regenAmount, Datum<int> regenCap, Datum<long> lastUpdate, Func<int> getter, Action<int> setter = null)
            : base(getter, setter)
        {
            LastUpdate = lastUpdate;
            RegenDelay = regenDelayTicks;
            RegenAmount = regenAmount;
            RegenCap = regenCap;
        }

        public RegeneratedInt(Datum<long> regenDelay, Datum<int> regenAmount, Datum<int> regenCap, Datum<long> lastUpdate, Datum<int> value)
            : this(regenDelay, regenAmount, regenCap, lastUpdate, value.Get, value.Set)
        {
        }

        public void Update(long now = -1)
        {
            if (now == -1)
                now = DateTime.Now.Ticks;

            Int32 value = Get();
            Int32 regenCap = RegenCap.Get();

            // Time spent at or above the cap does not build up regeneration.
            if (value >= regenCap)
            {
                LastUpdate.Set(now);
                return;
            }

            Int64 lastUpdate = LastUpdate.Get();
            Int64 regenTicks = RegenDelay.Get();
            Int32 regenAmount = RegenAmount.Get();

            Int64 delta = now - lastUpdate;

            if (delta < regenTicks)
                return;

            // At this point, we know we're going to change something.
            
            Int64 steps = delta / regenTicks; // Amount of full intervals passed.
            // Only whole intervals are consumed: delay 100, amount 2, cap 10, value 3, last update
            // 0 and now 350 give 3 steps, regen 6, value 9 and last update 300, keeping 50 ticks
            // of progress.
            delta = regenTicks * steps;
            Int32 regen = regenAmount * (Int32)steps;

            // Clamps when the int product wrapped or exceeds the room left; at now 450 in that
            // example, 8 exceeds 7, so the value becomes 10, the last update becomes 450 and
            // OnRegen gets 7.
            if (regen < regenAmount || (regenCap-value) < regen)
            {
                Int32 regenToCap = regenCap - value;
                value = regenCap;
                LastUpdate.Set(now);

                mOnRegen.Invoke(regenToCap);
            }
            else
            {
                value += regen;

                LastUpdate.Set(lastUpdate + delta);

                // OnRegen fires before Set, so handlers still read the old value.
                mOnRegen.Invoke(regen);
            }

            Set(value);
        }
    }
}
