// Stand-in for Unity's Object.Instantiate machinery (UnityEngine); written for this project, not
// Unity's code. Copies a GameObject tree with the serialized fields of every component (public or
// [SerializeField], not [NonSerialized]); references into the copied tree point to the copies.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var asset = original.ShallowCopy();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var from in map.Keys.OfType<Component>().ToList())
            {
                foreach (var f in Serialized.Fields(from.GetType()))
                {
                    f.SetValue(map[from], CopyValue(f.GetValue(from), map, 0));
                }
            }
            copy._inScene = true;
            copy.transform.Attach(parent);
            Engine.RefreshActivation(copy);
            return (Object)map[original];
        }

        /// <summary>New objects and components (no lifecycle yet) mirroring the source tree, recorded in map.</summary>
        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, false) { tag = source.tag };
            go._activeSelf = source._activeSelf;
            ((RectTransform)go.transform).CopyRectFrom((RectTransform)source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source._components.Where(c => !(c is Transform)))
            {
                var copy = go.AddComponentQuiet(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabled = b.enabled;
                }
                map[c] = copy;
            }
            foreach (var child in source.transform._children)
            {
                CopyTree(child.gameObject, map).transform.Attach(go.transform);
            }
            return go;
        }

        /// <summary>A serialized value copied: references into the tree mapped, lists and [Serializable] objects new.</summary>
        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                // A null field of a [Serializable] class type stays null in this stub, whereas
                // Unity's serializer never keeps such a field null and gives the copy a new
                // default instance.
                case null:
                case string _:
                case ValueType _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    }
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(CopyValue(item, map, depth));
                    }
                    return newList;
            }
            if (depth >= 10)
            {
                return null;
            }
            var type = value.GetType();
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            foreach (var f in Serialized.Fields(type))
            {
                f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return copy;
        }
    }

    /// <summary>Unity's serialization rules, as far as copies and prefab layouts need them.</summary>
    internal static class Serialized
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> _fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        /// <summary>Public or [SerializeField] instance fields of serializable types, not [NonSerialized] or readonly; bases first.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            return _fields.GetOrAdd(type, t =>
            {
                var found = Enumerable.Empty<FieldInfo>();
                for (; t != null && t.Assembly != typeof(object).Assembly && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    found = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false)
                            && !f.IsInitOnly && IsSerializable(f.FieldType))
                        .Concat(found);
                }
                return found.ToArray();
            });
        }

        internal static bool IsSerializable(Type type)
        {
            var item = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (item != null)
            {
                return !item.IsArray && !(item.IsGenericType && item.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(item);
            }
            // Generic types are never serializable in this stub, unlike Unity, which also
            // serializes fields of closed generic [Serializable] types such as a Foo<int>.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (!type.IsAbstract && !type.IsGenericType && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false));
        }
    }
}
