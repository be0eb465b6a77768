/*
 * Data component with an id and a version stored at top level, while other cached datums and
 * grouped components default to the Private group. The constructor writes entityId over any id in
 * the supplied data.
 */
using System;
using System.Collections.Generic;

namespace Taldavex.Data
{
    public class DataEntity : DataComponent
    {
        public DataEntity(string entityId, IDictionary<string, object> data = null) : base(data)
        {
            EntityId.Set(entityId);
        }

        static void AOTFix(DataEntity en)
        {
            en.GetOrCreateCachedDatum<double>(0, null, null);
            en.GetOrCreateCachedDatum<bool>(0, null, null);
            en.GetOrCreateCachedDatum<int>(0, null, null);
        }

        protected IDictionary<string, object> Private { get { return this.InternalJson("Private"); } }

        protected IDictionary<string, object> Public { get { return this.InternalJson("Public"); } }

        /// <summary>
        /// Version 0 keeps the stored key free of a version prefix.
        /// </summary>
        public Datum<String> EntityId { get { return GetOrCreateCachedDatum(0, "EntityId", () => "", this); } }

        public Datum<Int64> Version { get { return GetOrCreateCachedDatum<Int64>(0, "Version", () => 0, this); } }

        public static T Deserialize<T>(string entityId, IDictionary<string, object> data) where T : DataEntity
        {
            try
            {
                // Needs a public (string, IDictionary) constructor on T; any failure, including a
                // missing constructor or one that throws, returns null rather than an exception.
                return (T)Activator.CreateInstance(typeof(T), entityId, data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override Datum<DataComponent> GetComponent(string groupName, string componentName,
            Func<IDictionary<string, object>, DataComponent> defaultComponentProvider)
        {
            return GetComponent(Private.InternalJson(groupName), componentName, defaultComponentProvider);
        }

        protected override CachedDatum<T> GetOrCreateCachedDatum<T>(int version, string name, Func<T> valueInitializer,
            IDictionary<string, object> container = null)
        {
            // Only a null container is redirected to Private; EntityId and Version pass this
            // explicitly to stay at top level.
            if (container == null)
                container = Private;

            return base.GetOrCreateCachedDatum(version, name, valueInitializer, container);
        }
    }
}
