using System.Collections.Generic;
using System.Text.Json;

namespace Taldavex.Data
{
    /// <summary>
    /// Reads and writes datums inside a JSON-shaped dictionary, one group per version.
    /// </summary>
    public static class JsonExtensions
    {
        public delegate T Getter<T>(string version, string name, T defaultValue);
        public delegate void Setter<T>(string version, string name, T value);

        /// <summary>
        /// The dictionary stored under groupName; a new empty one is stored when there is none.
        /// </summary>
        public static IDictionary<string, object> InternalJson(this IDictionary<string, object> json, string groupName)
        {
            object stored;
            var group = json.TryGetValue(groupName, out stored) ? stored as IDictionary<string, object> : null;
            if (group == null)
                json[groupName] = group = new Dictionary<string, object>();

            return group;
        }

        /// <summary>
        /// Reads name inside the group of the version, the empty version being the container
        /// itself. A value stored as JSON or BSON decoding gives it is converted to T.
        /// </summary>
        public static Getter<T> GroupGetter<T>(this IDictionary<string, object> container)
        {
            return (version, name, defaultValue) =>
            {
                object value;
                if (!Group(container, version).TryGetValue(name, out value))
                    return defaultValue;
                if (value == null)
                    return default(T);
                if (value is T)
                    return (T)value;

                return JsonSerializer.SerializeToElement(value).Deserialize<T>();
            };
        }

        public static Setter<T> GroupSetter<T>(this IDictionary<string, object> container)
        {
            return (version, name, value) => Group(container, version)[name] = value;
        }

        private static IDictionary<string, object> Group(IDictionary<string, object> container, string version)
        {
            return version == "" ? container : container.InternalJson(version);
        }
    }
}
