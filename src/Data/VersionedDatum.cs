/*
 * Datum that reads and writes through getter and setter delegates keyed by a version tag and a
 * name, passing a fresh default on every read.
 */
using System;
using System.Collections.Generic;

namespace Taldavex.Data
{
    /** This datum is designed to use an embedded Dictionary<String, Object> as it's internal storage.
     */
    public class VersionedDatum<T> : Datum<T>
    {
        readonly String Version;
        readonly String Name;

        readonly Func<T> DefaultValueProvider;
        readonly JsonExtensions.Getter<T> Getter;
        readonly JsonExtensions.Setter<T> Setter;

        public VersionedDatum(int version, string name, Func<T> defaultValueProvider, JsonExtensions.Getter<T> getter, JsonExtensions.Setter<T> setter)
        {
            // Version 0 gives an empty tag; version 1 gives "v1".
            Version = version != 0 ? "v" + version : "";

            Name = name;

            DefaultValueProvider = defaultValueProvider;
            Getter = getter;
            Setter = setter;
        }

        public VersionedDatum (int version, string name, Func<T> defaultValueProvider, IDictionary<string, object> container)
            : this(version, name, defaultValueProvider, container.GroupGetter<T>(), container.GroupSetter<T>())
        {
        }

        public override T Get()
        {
            // DefaultValueProvider runs on every read, whether or not a value is stored.
            return Getter(Version, Name, DefaultValueProvider());
        }

        protected override void InternalSet(T newValue)
        {
            // No comparison or event here; change detection is left to the Set that calls this.
            Setter(Version, Name, newValue);
        }
    }
}
