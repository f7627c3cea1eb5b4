// Stand-in for UnityEngine (JSON module): JsonUtility, with Unity's rules (public or [SerializeField]
// fields of [Serializable] types, no properties, no dictionaries) on top of Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private sealed class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                UnityStandIn.Serializer.SerializedFields(objectType).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Error = (s, e) => e.ErrorContext.Handled = e.ErrorContext.Member != null,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        // Like Unity: a blank text gives the default; malformed JSON throws ArgumentException.
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// A top-level JSON array is deserialized here when the type is an array or list, where
        /// Unity accepts only JSON that represents an object.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            try
            {
                var obj = JsonConvert.DeserializeObject(json, type, Settings);
                if (obj == null && !type.IsValueType) obj = Activator.CreateInstance(type, true);
                return obj;
            }
            catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            try { JsonConvert.PopulateObject(json, objectToOverwrite, Settings); }
            catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
        }
    }
}
