// Not Unity's: Unity's serialization rules as the stand-in needs them: which fields are serialized, the
// defaults a new component gets, and the copy that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Serializer
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly StandIn = typeof(Engine).Assembly;

        /// <summary>The serialized fields of a script or [Serializable] class, base classes first.</summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(Flags)).Where(IsSerialized);
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) return false;
            // A [SerializeReference] field whose declared type is an interface or an abstract
            // class is dropped here, since the type test rejects both; Unity serializes such
            // fields.
            bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
            return marked && IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested collections such as int[][] or List<List<int>> pass here whenever the
            // innermost element type does; Unity does not serialize an array or list whose element
            // is itself an array or list.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.Assembly == StandIn || t.Namespace != null && t.Namespace.StartsWith("System")) return t.IsValueType || typeof(UnityEventBase).IsAssignableFrom(t) || t.IsSerializable && t.Assembly == StandIn;
            return !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsSerializable;
        }

        private static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && IsSerializableType(t)
            && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        /// <summary>Unity's defaults for a new object: serialized arrays and lists empty, strings "", [Serializable] classes new.</summary>
        public static void ApplyDefaults(object obj, int depth = 0)
        {
            var type = obj.GetType();
            if (type.Assembly == StandIn || depth > 7) return;
            foreach (var f in SerializedFields(type))
            {
                if (f.GetValue(obj) != null) continue;
                var ft = f.FieldType;
                if (ft == typeof(string)) f.SetValue(obj, "");
                else if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(ft));
                else if (IsSerializableClass(ft) && !f.IsDefined(typeof(SerializeReference), true))
                {
                    var value = New(ft);
                    if (value == null) continue;
                    if (!typeof(UnityEventBase).IsAssignableFrom(ft)) ApplyDefaults(value, depth + 1);
                    f.SetValue(obj, value);
                }
            }
        }

        private static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }

        // Copies what Instantiate copies from src into dst: serialized fields of scripts, every field of
        // the stand-in's own components; references into the cloned hierarchy are pointed at the copy.
        internal static void CopyInto(object src, object dst, IDictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Transform) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                    if (t.Assembly == StandIn ? !f.IsLiteral : IsSerialized(f))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        private static object CopyValue(object v, IDictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case UnityEventBase e:
                    var events = (UnityEventBase)New(v.GetType());
                    e.CopyPersistentTo(events, o => o != null && map.TryGetValue(o, out var m) ? m : o);
                    return events;
                case Delegate _: return null;
                case Array a:
                    var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return copy;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (depth > 7) return v;
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var item in list) l.Add(CopyValue(item, map, depth));
                return l;
            }
            if (t.Assembly == StandIn || !IsSerializableClass(t)) return v;
            // Each reference is cloned on its own, so two [SerializeReference] fields sharing one
            // object get two separate copies; Unity keeps such shared references shared within the
            // copied object.
            var clone = New(t);
            CopyInto(v, clone, map, depth + 1);
            return clone;
        }
    }
}
