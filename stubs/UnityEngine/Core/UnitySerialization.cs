// Unity's field serialization rules, for the stand-in's Instantiate, AddComponent/CreateInstance and JsonUtility:
// a plain stand-in, not Unity's code. Public or [SerializeField]/[SerializeReference] instance fields of serializable
// types, not [NonSerialized] or readonly. A copy is deep, copies a shared instance once and stops at depth 10.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class UnitySerialization
    {
        private const int MaxDepth = 10;
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> serializable = new ConcurrentDictionary<Type, bool>();

        internal sealed class Copy
        {
            internal readonly Dictionary<Object, Object> Map = new Dictionary<Object, Object>();
            internal readonly Dictionary<object, object> References = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            internal readonly List<ISerializationCallbackReceiver> Receivers = new List<ISerializationCallbackReceiver>();

            internal void Finish()
            {
                foreach (ISerializationCallbackReceiver receiver in Receivers)
                {
                    Guard(receiver.OnAfterDeserialize);
                }
            }
        }

        internal static FieldInfo[] Fields(Type type) => fields.GetOrAdd(type, t =>
        {
            List<Type> chain = new List<Type>();
            for (Type x = t; x != null && x != typeof(object) && x != typeof(Object); x = x.BaseType)
            {
                chain.Insert(0, x);
            }
            return chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(IsSerialized).ToArray();
        });

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (IsReference(f))
            {
                return !f.FieldType.IsValueType;
            }
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType, true);
        }

        internal static bool IsReference(FieldInfo f) => f.IsDefined(typeof(SerializeReference), false);

        private static bool IsSerializable(Type t, bool collection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            Type element = ElementType(t);
            if (element != null)
            {
                return collection && IsSerializable(element, false);
            }
            return serializable.GetOrAdd(t, x => !x.IsAbstract && !x.IsInterface && !x.ContainsGenericParameters
                && !typeof(Delegate).IsAssignableFrom(x) && !x.IsArray
                && (x.IsValueType && x.Assembly == typeof(Object).Assembly
                    || x.IsDefined(typeof(SerializableAttribute), false) && x.Assembly != typeof(object).Assembly));
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void);
            }
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        internal static object New(Type type)
        {
            try
            {
                return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void FillNulls(object target, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                if (IsReference(f) || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                {
                    continue;
                }
                object value = f.GetValue(target);
                if (value == null)
                {
                    value = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
                    f.SetValue(target, value);
                }
                if (value != null && ElementType(t) == null)
                {
                    FillNulls(value, depth + 1);
                }
            }
        }

        internal static void CopyFields(object source, object target, Type type, Copy copy, int depth)
        {
            if (source is ISerializationCallbackReceiver before)
            {
                Guard(before.OnBeforeSerialize);
            }
            foreach (FieldInfo f in Fields(type))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, IsReference(f), copy, depth));
            }
            if (source is IDictionary from && target is IDictionary to)
            {
                foreach (DictionaryEntry entry in from)
                {
                    to[CopyValue(entry.Key, entry.Key.GetType(), false, copy, depth + 1)] =
                        entry.Value == null ? null : CopyValue(entry.Value, entry.Value.GetType(), false, copy, depth + 1);
                }
            }
            if (target is ISerializationCallbackReceiver after)
            {
                copy.Receivers.Add(after);
            }
        }

        private static object CopyValue(object value, Type type, bool byReference, Copy copy, int depth)
        {
            if (value is Object o)
            {
                return copy.Map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value == null && typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            if (type.IsPrimitive || type.IsEnum || value is string || type == typeof(string) || byReference && value == null)
            {
                return value;
            }
            if (type.IsValueType)
            {
                CopyFields(value, value, type, copy, depth + 1);
                return value;
            }
            if (value != null && copy.References.TryGetValue(value, out object seen))
            {
                return seen;
            }
            if (depth > MaxDepth)
            {
                return null;
            }
            Type element = ElementType(type);
            if (type.IsArray)
            {
                Array from = (Array)value ?? Array.CreateInstance(element, 0);
                Array to = Array.CreateInstance(element, from.Length);
                for (int i = 0; i < from.Length; i++)
                {
                    to.SetValue(CopyValue(from.GetValue(i), element, false, copy, depth + 1), i);
                }
                return to;
            }
            if (element != null)
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value ?? Array.Empty<object>())
                {
                    list.Add(CopyValue(item, element, false, copy, depth + 1));
                }
                return list;
            }
            Type made = byReference ? value.GetType() : type;
            object result = New(made);
            if (result == null || value == null)
            {
                if (result != null)
                {
                    FillNulls(result, depth + 1);
                }
                return result;
            }
            copy.References[value] = result;
            CopyFields(value, result, made, copy, depth + 1);
            return result;
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
