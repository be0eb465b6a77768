using System;
using System.Collections.Generic;

namespace Taldavex.Data
{
    /** This datum is designed to use an embedded Dictionary<String, Object> as it's internal storage.
     */
    public class VersionedDatum<Type> : Datum<Type>
    {
        readonly String Version;
        readonly String Name;

        readonly Func<Type> DefaultValueProvider;
        readonly JsonExtensions.Getter<Type> Getter;
        readonly JsonExtensions.Setter<Type> Setter;

        public VersionedDatum(int version, string name, Func<Type> defaultValueProvider, JsonExtensions.Getter<Type> getter, JsonExtensions.Setter<Type> setter)
        {
            // Version 0 uses an empty prefix; others use "v" plus the number, such as "v1".
            Version = version != 0 ? "v" + version : "";

            Name = name;

            DefaultValueProvider = defaultValueProvider;
            Getter = getter;
            Setter = setter;
        }

        public VersionedDatum (int version, string name, Func<Type> defaultValueProvider, IDictionary<string, object> container)
            : this(version, name, defaultValueProvider, container.GroupGetter<Type>(), container.GroupSetter<Type>())
        {
        }

        public override Type Get()
        {
            // The default provider runs on every read, even when a value is stored.
            return Getter(Version, Name, DefaultValueProvider());
        }

        protected override void InternalSet(Type newValue)
        {
            Setter(Version, Name, newValue);
        }
    }
}
