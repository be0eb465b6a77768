/*
 * Caches the value of a getter-backed datum and re-reads it only after Update, a Set, or a change
 * event from a registered dependency. A re-read compares the old and new values and fires
 * OnChanged only when they differ, so subscribers see real changes only.
 */
using System;
using System.Collections.Generic;

namespace Taldavex.Data
{
    public class CachedDatum<T> : CalculatedDatum<T>
    {
        private T mCachedValue;
        /// <summary>
        /// False means the next Get must reload from the getter.
        /// </summary>
        private bool mUpdated = false;

        private readonly List<IDatum> Dependencies = new List<IDatum>();

        public CachedDatum(Func<T> getter, Action<T> setter = null, params IDatum[] datums) : base(getter, setter) 
        {
            RegisterDependencies(datums);
        }

        /// <summary>
        /// Registers the wrapped datum as its own dependency, so a change made directly through it
        /// refreshes this cache.
        /// </summary>
        public CachedDatum(Datum<T> datum) : this(datum.Get, datum.Set)
        {
            RegisterDependencies(datum);
        }

        public CachedDatum(int version, string name, Func<T> defaultValueProvider, JsonExtensions.Getter<T> getter,
            JsonExtensions.Setter<T> setter)
            : this(new VersionedDatum<T>(version, name, defaultValueProvider, getter, setter))
        {
        }

        public CachedDatum(int version, string name, Func<T> defaultValueProvider,
            IDictionary<string, object> container)
            : this(new VersionedDatum<T>(version, name, defaultValueProvider, container))
        {
        }

        ~CachedDatum()
        {
            UnregisterDependencies();
        }

        public void Update()
        {
            mUpdated = false;
            mCachedValue = Get();
        }

        public override T Get()
        {
            // On the first load oldValue is default(T): for an int that is 0, so loading 0 fires
            // nothing, while a string going from null to "a" fires once.
            if (!mUpdated)
            {
                T oldValue = mCachedValue;
                T newValue = base.Get();
                mCachedValue = newValue;
                mUpdated = true;

                if (newValue == null
                    ? oldValue != null
                    : !newValue.Equals(oldValue))
                    mOnChanged.Invoke(oldValue, newValue);
            }

            return mCachedValue;
        }

        protected override void InternalSet(T newValue)
        {
            base.InternalSet(newValue);
            Update();
        }

        /// <summary>
        /// Bypasses the base comparison; the Update inside InternalSet reloads the value and fires
        /// any change event.
        /// </summary>
        public override void Set(T newValue)
        {
            InternalSet(newValue);
        }

        public void RegisterDependencies(params IDatum[] datums)
        {
            foreach (var datum in datums)
            {
                Dependencies.Add(datum);
                // Each dependency change reruns Update, which reloads at once.
                datum.UntypedOnChange += Update;
            }
        }

        protected void UnregisterDependencies()
        {
            foreach (var datum in Dependencies)
            {
                datum.UntypedOnChange -= Update;
            }
        }
    }
}
