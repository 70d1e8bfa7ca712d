// Stand-in for the Unity engine's JsonUtility (Newtonsoft parses; Unity's field rules apply) and for its serialized-field
// rules, which Instantiate shares. Leaves out object references in JSON and the editor's serialization callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Types derived from UnityEngine.Object are constructed like any other type here,
            // unlike Unity, whose FromJson throws an ArgumentException for them.
            var obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            return Serialization.Fill(obj, Parse(json), 0);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            // A null target fails here with a NullReferenceException from Fill, unlike Unity,
            // which throws an ArgumentNullException.
            Serialization.Fill(objectToOverwrite, Parse(json), 0);
        }

        static JObject Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            var token = JToken.ReadFrom(reader);
            if (reader.Read()) throw new ArgumentException("JSON parse error: The document root must not follow by other values.");
            return token as JObject ?? throw new ArgumentException("JSON must represent an object type.");
        }
    }

    // Unity's serialization rules: public or [SerializeField] instance fields (not [NonSerialized], not readonly) of
    // serializable types: primitives, enums, strings, engine structs, [Serializable] classes and structs, Object
    // references, and one-dimensional arrays and Lists of those.
    internal static class Serialization
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && !Engine.IsBase(t) && t != typeof(ValueType); t = t.BaseType)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((fi.IsPublic || fi.IsDefined(typeof(SerializeField), true)) && !fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(fi.FieldType))
                            list.Add(fi);
                return cache[type] = list.ToArray();
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !IsCollection(t.GetElementType()) && IsSerializable(t.GetElementType());
            if (IsList(t)) return !IsCollection(t.GetGenericArguments()[0]) && IsSerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(object).Assembly || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Assembly == engine;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsCollection(Type t) => t.IsArray || IsList(t);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        static bool IsComposite(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !IsCollection(t);

        static IList NewCollection(Type t, int count) => t.IsArray ? Array.CreateInstance(t.GetElementType(), count) : (IList)Activator.CreateInstance(t);

        static IList Add(IList list, int i, object v)
        {
            if (list is Array) list[i] = v;
            else list.Add(v);
            return list;
        }

        // ---- JSON in ----

        internal static object Fill(object target, JObject jo, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType) || IsCollection(f.FieldType) && typeof(Object).IsAssignableFrom(ElementType(f.FieldType))) continue;
                if (jo.TryGetValue(f.Name, out var token)) f.SetValue(target, Convert(token, f.FieldType, f.GetValue(target), depth));
            }
            return Normalize(target, depth);
        }

        static object Convert(JToken token, Type type, object current, int depth)
        {
            if (type == typeof(string))
            {
                if (token is JValue v && v.Value != null && !(v.Value is bool)) return System.Convert.ToString(v.Value, CultureInfo.InvariantCulture);
                return token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : current as string ?? "";
            }
            if (type == typeof(LayerMask))
                return token.Type == JTokenType.Integer ? (LayerMask)(int)token : token is JObject lo && lo.TryGetValue("value", out var lv) ? (LayerMask)(int)lv : current;
            if (type.IsPrimitive || type.IsEnum)
            {
                if (token.Type == JTokenType.Null) return current;
                try
                {
                    if (type.IsEnum && token.Type == JTokenType.Integer) return Enum.ToObject(type, (long)token);
                    return token.ToObject(type);
                }
                catch (Exception)
                {
                    return current;
                }
            }
            if (IsCollection(type))
            {
                var items = token as JArray ?? new JArray();
                var list = NewCollection(type, items.Count);
                for (int i = 0; i < items.Count; i++) Add(list, i, Convert(items[i], ElementType(type), null, depth + 1));
                return list;
            }
            if (depth >= MaxDepth) return current;
            var obj = current ?? Activator.CreateInstance(type, true);
            return token is JObject jo ? Fill(obj, jo, depth + 1) : Normalize(obj, depth + 1);
        }

        // Serialized strings are never null ("" instead), nested serializable objects and collections never missing.
        internal static object Normalize(object target, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (t == typeof(string)) { if (v == null) f.SetValue(target, ""); }
                else if (IsCollection(t))
                {
                    if (v == null) f.SetValue(target, NewCollection(t, 0));
                    else if (IsComposite(ElementType(t)) || ElementType(t) == typeof(string))
                    {
                        var list = (IList)v;
                        for (int i = 0; i < list.Count; i++) list[i] = NormalizeValue(list[i], ElementType(t), depth);
                    }
                }
                else if (IsComposite(t) && depth < MaxDepth) f.SetValue(target, NormalizeValue(v, t, depth));
            }
            return target;
        }

        static object NormalizeValue(object v, Type t, int depth)
        {
            if (t == typeof(string)) return v ?? "";
            if (depth >= MaxDepth) return v;
            return Normalize(v ?? Activator.CreateInstance(t, true), depth + 1);
        }

        // ---- Instantiate ----

        // Copies field values from src to dst (same type): for engine types every field, for scripts the serialized
        // ones. Object references found in map are re-pointed; lists and serializable objects are deep-copied.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && !Engine.IsBase(t); t = t.BaseType)
            {
                bool all = t.Assembly == engine;
                var fields = all ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) : null;
                if (!all)
                {
                    fields = Array.FindAll(Fields(src.GetType()), f => f.DeclaringType == t);
                }
                foreach (var f in fields)
                    if (!f.IsStatic) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, 0));
            }
        }

        static object Copy(object v, Type type, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || type.IsPrimitive || type.IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (v is Array md && md.Rank > 1) return md.Clone();
            if (v is IList list && IsCollection(v.GetType()))
            {
                var copy = NewCollection(v.GetType(), list.Count);
                for (int i = 0; i < list.Count; i++) Add(copy, i, Copy(list[i], ElementType(v.GetType()), map, depth + 1));
                return copy;
            }
            if (v.GetType().IsValueType || depth >= MaxDepth || !IsSerializable(v.GetType())) return v;
            var clone = Activator.CreateInstance(v.GetType(), true);
            foreach (var f in Fields(v.GetType())) f.SetValue(clone, Copy(f.GetValue(v), f.FieldType, map, depth + 1));
            return clone;
        }
    }
}
