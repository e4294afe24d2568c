// Stand-in for Unity's JsonUtility: writes and reads an object's public fields (not properties,
// not [NonSerialized] fields) through System.Text.Json, as Unity does; top-level arrays are not its job.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions compact = Options(false);
        private static readonly JsonSerializerOptions pretty = Options(true);

        private static JsonSerializerOptions Options(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(FieldsOnly);
            return new JsonSerializerOptions { IncludeFields = true, WriteIndented = indented, TypeInfoResolver = resolver };
        }

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                var field = info.Properties[i].AttributeProvider as FieldInfo;
                // Only public fields reach this filter, since System.Text.Json leaves private ones
                // out, so a private field marked [SerializeField] is not written here, unlike
                // Unity, which writes it.
                if (field == null || field.IsDefined(typeof(System.NonSerializedAttribute))) info.Properties.RemoveAt(i);
            }
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? string.Empty : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, compact);
        }
    }
}
