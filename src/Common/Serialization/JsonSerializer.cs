using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using UnityEngine;

namespace Common.Serialization
{
    /// <summary>
    /// JSON through Newtonsoft.Json. Writes and reads public fields, [SerializeField] fields and
    /// properties with a public getter and a setter of any access; get-only properties are not
    /// written.
    /// </summary>
    public static class JsonSerializer
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsContractResolver()
        };

        /// <summary>
        /// "null" or an empty text gives null (default).
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        private sealed class FieldsContractResolver : DefaultContractResolver
        {
            private const BindingFlags MEMBERS = BindingFlags.Instance | BindingFlags.Public
                | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                // Base classes too, for their private [SerializeField] fields.
                for (var type = objectType; type != typeof(object); type = type.BaseType)
                {
                    members.AddRange(type.GetFields(MEMBERS).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), true)));
                    members.AddRange(type.GetProperties(MEMBERS).Where(p => p.GetGetMethod() != null && p.GetSetMethod(true) != null));
                }

                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
