/*
 * Abstract value holder with typed and untyped change events; the typed handler starts out
 * forwarding to the untyped one, so untyped subscribers hear every typed change.
 */
using System;
using System.Collections.Generic;

namespace Taldavex.Data
{
    public abstract class Datum<T> : IDatum
    {
        public delegate void ChangedEventHandler(T oldValue, T newValue);
        protected ChangedEventHandler mOnChanged;

        public abstract T Get();
        protected abstract void InternalSet(T newValue);

        protected Datum()
        {
            mUntypedOnChanged = () => { };
            mOnChanged = (oldVal, newVal) => mUntypedOnChanged();
        }

        protected Action mUntypedOnChanged;
        public event ChangedEventHandler OnChanged
        {
            add { mOnChanged += value; }
            remove { mOnChanged -= value; }
        }
        public event Action UntypedOnChange
        {
            add { mUntypedOnChanged += value; }
            remove { mUntypedOnChanged -= value; }
        }

        public virtual void Set(T newValue)
        {
            // Reads back after writing so the event reports the value the store actually holds,
            // and fires only when it differs under the default equality comparer.
            T oldVal = Get();
            InternalSet(newValue);
            newValue = Get();
            if (!EqualityComparer<T>.Default.Equals(oldVal, newValue))
                mOnChanged.Invoke(oldVal, newValue);
        }


        /// <summary>
        /// Property form of Get and Set, with the same event behaviour.
        /// </summary>
        public T Value
        {
            get { return Get(); }
            set { Set(value); }
        }

        static void AOTFix()
        {
            Datum<string>.ChangedEventHandler x = null;
            x(String.Empty, String.Empty);
        }
    }
}
