// Stand-in for UnityEngine.JsonUtility with Unity's rules: public and [SerializeField] fields
// of [Serializable] types, lists and arrays; no properties, dictionaries or top-level arrays;
// a null string or object is written as empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
                return "";
            return Write(obj, obj.GetType(), 0).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            // Malformed text makes JToken.Parse throw Newtonsoft's JsonReaderException. Unity's
            // FromJson throws an ArgumentException for a JSON parse error instead.
            JToken token = JToken.Parse(json);
            if (!(token is JObject o))
                throw new ArgumentException("JSON must represent an object type.");
            object target = New(type);
            Fill(target, o);
            return target;
        }

        // As Unity's serializer: the parameterless constructor if there is one, else no constructor.
        static object New(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType()) && !IsCollection(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(t.GetGenericArguments()[0]) && !IsCollection(t.GetGenericArguments()[0]);
            return t.IsSerializable && !t.IsGenericType && !t.IsAbstract && !typeof(IDictionary).IsAssignableFrom(t);
        }

        static bool IsCollection(Type t)
        {
            return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        static JToken Write(object value, Type type, int depth)
        {
            if (type == typeof(string))
                return new JValue((string)value ?? "");
            if (type.IsEnum)
                return new JValue(Convert.ToInt64(value));
            if (type.IsPrimitive)
                return new JValue(value);
            if (typeof(Object).IsAssignableFrom(type))
                return new JObject(new JProperty("instanceID", value is Object o && o != null ? o.GetInstanceID() : 0));
            if (IsCollection(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var array = new JArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                        array.Add(Write(item, element, depth + 1));
                return array;
            }
            var obj = new JObject();
            if (depth > 10)
                return obj;
            if (value == null)
                value = New(type);
            foreach (FieldInfo f in Fields(type))
                obj[f.Name] = Write(f.GetValue(value), f.FieldType, depth + 1);
            return obj;
        }

        static void Fill(object target, JObject o)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (!o.TryGetValue(f.Name, out JToken token))
                    continue;
                f.SetValue(target, Read(token, f.FieldType, f.GetValue(target)));
            }
        }

        static object Read(JToken token, Type type, object existing)
        {
            if (type == typeof(string))
                return token.Type == JTokenType.Null ? null : token.Type == JTokenType.String || token is JValue ? token.ToString() : existing;
            if (type.IsEnum)
                return token.Type == JTokenType.Integer ? Enum.ToObject(type, token.Value<long>()) : existing;
            if (type.IsPrimitive)
            {
                if (!(token is JValue v) || v.Value == null)
                    return existing;
                try
                {
                    if (type == typeof(bool))
                        return v.Type == JTokenType.Boolean ? v.Value<bool>() : existing;
                    if (v.Type != JTokenType.Integer && v.Type != JTokenType.Float)
                        return existing;
                    return Convert.ChangeType(v.Value, type, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (OverflowException)
                {
                    return existing;
                }
            }
            if (typeof(Object).IsAssignableFrom(type))
                return existing;
            if (IsCollection(type))
            {
                if (!(token is JArray array))
                    return existing;
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = array.Select(t => Read(t, element, element.IsValueType ? Activator.CreateInstance(element) : null)).ToList();
                if (type.IsArray)
                {
                    Array result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        result.SetValue(items[i], i);
                    return result;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            if (!(token is JObject o))
                return existing;
            object target = existing ?? New(type);
            Fill(target, o);
            return target;
        }
    }
}
