// Replacement for the Metsys.Bson deserializer, which no package registry serves: the one call
// the library makes, handing the reading on to Newtonsoft.Json.Bson. Not the original code.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace Metsys.Bson
{
    public class Deserializer
    {
        public class Options
        {
            /// <summary>
            /// Reads 32-bit integers as long. Newtonsoft's reader gives every integer as long, so
            /// this is always so.
            /// </summary>
            public bool LongIntegers { get; set; }
        }

        /// <summary>
        /// Reads a BSON document into Dictionary&lt;string, object&gt; with nested dictionaries
        /// and List&lt;object&gt; for arrays.
        /// </summary>
        public static T Deserialize<T>(byte[] objectData, Options options)
        {
            using (var reader = new BsonDataReader(new MemoryStream(objectData)))
                return (T)ToObject(JToken.ReadFrom(reader));
        }

        static object ToObject(JToken token)
        {
            var obj = token as JObject;
            if (obj != null)
            {
                var dictionary = new Dictionary<string, object>();
                foreach (var property in obj.Properties())
                    dictionary[property.Name] = ToObject(property.Value);
                return dictionary;
            }

            var array = token as JArray;
            if (array != null)
            {
                var list = new List<object>();
                foreach (var item in array)
                    list.Add(ToObject(item));
                return list;
            }

            return ((JValue)token).Value;
        }
    }
}
