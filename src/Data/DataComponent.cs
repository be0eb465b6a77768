/*
 * Dictionary that is both a JSON-like store and a factory for datums over it. Datums are created
 * lazily and kept in mDatums by name. Later calls with the same name return that same object,
 * whatever container or initializer they pass. Cached datums store their values under a
 * version-and-name key in a container, by default this dictionary. GetComponent turns nested
 * entries into DataComponent objects on first read.
 */
using System;
using System.Collections.Generic;

namespace Taldavex.Data
{
    public class DataComponent : Dictionary<string, object>
    {
        /// <summary>
        /// Datums by name, in one namespace for the whole component, so two datums in different
        /// containers must not share a name.
        /// </summary>
        protected IDictionary<string, IDatum> mDatums;

        /// <summary>
        /// Copies the data in; the datums are made on first use.
        /// </summary>
        public DataComponent(IDictionary<string, object> data = null) : base(data ?? new Dictionary<string, object>())
        {
            mDatums = new Dictionary<string, IDatum>();
        }

        static void AOTFix(DataComponent dc)
        {
            dc.GetOrCreateCachedDatum<int>(0, null, null);
            dc.GetOrCreateCachedDatum<float>(0, null, null);
        }

        protected bool HasDatum(string name)
        {
            return mDatums.ContainsKey(name);
        }

        [Obsolete("Use HasDatum and assign default values")]
        protected T GetOrCreateDatum<T>(string datumName, Func<T> datumInitializer) where T : class, IDatum
        {
            if (!HasDatum(datumName))
                mDatums[datumName] = datumInitializer();

            return GetDatum<T>(datumName);
        }

        protected T GetDatum<T>(string datumName) where T : class, IDatum
        {
            if (!HasDatum(datumName))
                return null;

            IDatum ret = mDatums[datumName];
            T retTyped = ret as T;
            // A name already used for a datum of another type is an error, not a null.
            if (retTyped == null)
                throw new Exception(String.Format("A datum named `{0}` already existed with inapropriate type. Current: `{1}`, Expected: `{2}`",
                    datumName, ret.GetType(), typeof(T)));

            return retTyped;
        }

        [Obsolete("Use HasDatum and assign default values")]
        protected virtual CachedDatum<T> GetOrCreateCachedDatum<T>(int version, string name, Func<T> valueInitializer,
            IDictionary<string, object> container = null)
        {
            if (container == null)
                container = this;

            // Version, initializer and container take effect only on first creation.
            if (!HasDatum(name))
            {
                mDatums[name] = new CachedDatum<T>(version, name, valueInitializer, container);
            }

            return GetDatum<CachedDatum<T>>(name);
        }

        protected Datum<DataComponent> GetComponent(IDictionary<string, object> container, string componentName, 
            Func<IDictionary<string, object>, DataComponent> defaultComponentProvider)
        {
            if (!HasDatum(componentName))
            {
                mDatums[componentName] = new CalculatedDatum<DataComponent>(() =>
                {
                    // A missing entry is filled with the default the provider builds from null.
                    if (!container.ContainsKey(componentName))
                        container[componentName] = defaultComponentProvider(null);

                    Object data = container[componentName];

                    DataComponent content = data as DataComponent;

                    // A stored plain dictionary, for example from deserialized data, is wrapped by
                    // the provider and written back, so later reads return the same DataComponent
                    // object; any other type reaches the provider as null.
                    if (content == null)
                    {
                        content = defaultComponentProvider(data as IDictionary<string, object>);
                        container[componentName] = content;
                    }

                    return content;
                });
            }

            return GetDatum<CalculatedDatum<DataComponent>>(componentName);
        }

        protected virtual Datum<DataComponent> GetComponent(string componentName,
            Func<IDictionary<string, object>, DataComponent> defaultComponentProvider)
        {
            return GetComponent(this, componentName, defaultComponentProvider);
        }

        protected virtual Datum<DataComponent> GetComponent(string groupName, string componentName,
            Func<IDictionary<string, object>, DataComponent> defaultComponentProvider)
        {
            // Looks the component up inside the dictionary InternalJson returns for groupName
            // rather than at the top level.
            return GetComponent(this.InternalJson(groupName), componentName, defaultComponentProvider);
        }
    }
}
