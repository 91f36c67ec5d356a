// Stand-in for Unity's prefab assets (UnityEngine); written for this project, not Unity's code.
// Builds a template GameObject (outside the scene) from a layout file Assets/Resources/<path>.json:
//   { "type": "MainUI", "name": "x", "pos": [x, y], "size": [w, h], "active": false, "in": "<name>", "click": "<method>",
//     "fields": { "<field>": {object} | [{object}, ...] | <count of blanks> | "<Resources path>" | "self" | <value> },
//     "children": [ {object}, ... ] }
// "in" places the object inside the object of that name in the same file (its "pos" is then local to that one);
// "click" gives the object a Button that calls that method of the nearest form or component above that has it,
// as the editor's On Click list does; a Transform or GameObject field set to "self" is the object that holds it.
// Every serialized field of a UnityEngine.Object type on the game's own components that the file
// does not set gets a blank: a child named after the field carrying the field's type, filled the
// same way (a field whose type is that of an ancestor being built refers to the ancestor); a sprite,
// texture or audio clip field gets a blank asset; an unset array or list is empty. "fields" may also
// set primitive fields, or properties (e.g. a Text's "text").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class PrefabBuilder
    {
        const int MaxDepth = 10;
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        [ThreadStatic] static List<(GameObject, string)> _moves;

        internal static GameObject Build(string name, JsonElement spec, Type rootType)
        {
            var go = new GameObject(name, false);
            _moves = new List<(GameObject, string)>();
            Fill(go, spec, rootType, new List<Component>());
            foreach (var (moved, into) in _moves)
            {
                var target = Named(go.transform, into, moved.transform);
                if (target == null)
                {
                    Debug.LogError("Prefab layout " + name + ": no object " + into + " for " + moved.name);
                }
                else
                {
                    moved.transform.Attach(target);
                }
            }
            return go;
        }

        /// <summary>The first object of that name under tra (depth first), not inside skip.</summary>
        static Transform Named(Transform tra, string name, Transform skip)
        {
            if (tra == skip)
            {
                return null;
            }
            if (tra.name == name)
            {
                return tra;
            }
            for (int i = 0; i < tra.childCount; i++)
            {
                if (Named(tra.GetChild(i), name, skip) is Transform found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>A component type by full or short name from the loaded assemblies (game scripts first).</summary>
        internal static Type FindType(string name)
        {
            lock (_types)
            {
                if (!_types.TryGetValue(name, out var found))
                {
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        foreach (var t in asm.IsDynamic ? Type.EmptyTypes : asm.GetExportedTypes())
                        {
                            if ((t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t) && (found == null || asm.GetName().Name == "Assembly-CSharp"))
                            {
                                found = t;
                            }
                        }
                    }
                    _types[name] = found;
                }
                if (found == null)
                {
                    Debug.LogError("Prefab layout: no component type " + name);
                }
                return found;
            }
        }

        static bool Has(JsonElement spec, string name, out JsonElement value)
        {
            value = default;
            return spec.ValueKind == JsonValueKind.Object && spec.TryGetProperty(name, out value);
        }

        /// <summary>Sets up go from its spec with a component of the type; returns the component (or go when none).</summary>
        static object Fill(GameObject go, JsonElement spec, Type type, List<Component> ancestors)
        {
            if (Has(spec, "type", out var v))
            {
                type = FindType(v.GetString()) ?? type;
            }
            if (Has(spec, "name", out v))
            {
                go.name = v.GetString();
            }
            if (Has(spec, "pos", out v))
            {
                go.transform.localPosition = new Vector3(v[0].GetSingle(), v[1].GetSingle(), v.GetArrayLength() > 2 ? v[2].GetSingle() : 0);
            }
            if (Has(spec, "size", out v))
            {
                ((RectTransform)go.transform).sizeDelta = new Vector2(v[0].GetSingle(), v[1].GetSingle());
            }
            if (Has(spec, "active", out v))
            {
                go._activeSelf = v.GetBoolean();
            }
            if (Has(spec, "in", out v))
            {
                _moves.Add((go, v.GetString()));
            }
            var main = type != null && typeof(Component).IsAssignableFrom(type) ? go.AddComponent(type) : null;
            var chain = new List<Component>(ancestors);
            if (Has(spec, "click", out v))
            {
                var button = go.AddComponent<UI.Button>();
                button._method = v.GetString();
                button._target = chain.Find(c => c.GetType().GetMethod(button._method, Type.EmptyTypes) != null);
            }
            if (main != null && !(main is Transform) && chain.Count < MaxDepth)
            {
                chain.Insert(0, main);
                FillFields(main, Has(spec, "fields", out v) ? v : default, chain);
            }
            if (Has(spec, "children", out v))
            {
                foreach (var childSpec in v.EnumerateArray())
                {
                    Fill(NewChild(go, "GameObject"), childSpec, null, chain);
                }
            }
            return (object)main ?? go;
        }

        static GameObject NewChild(GameObject parent, string name)
        {
            var child = new GameObject(name, false);
            child.transform.Attach(parent.transform);
            return child;
        }

        static void FillFields(Component target, JsonElement fields, List<Component> chain)
        {
            bool blanks = target.GetType().Assembly != typeof(Object).Assembly;
            var done = new HashSet<string>();
            foreach (var f in Serialized.Fields(target.GetType()))
            {
                done.Add(f.Name);
                if (Has(fields, f.Name, out var value))
                {
                    f.SetValue(target, FromSpec(target.gameObject, f.Name, f.FieldType, value, chain));
                }
                else if (blanks && Blank(target.gameObject, f.Name, f.FieldType, chain) is object blank)
                {
                    f.SetValue(target, blank);
                }
            }
            if (fields.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var p in fields.EnumerateObject())
            {
                var prop = target.GetType().GetProperty(p.Name, Any);
                var field = target.GetType().GetField(p.Name, Any);
                if (done.Contains(p.Name))
                {
                    continue;
                }
                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(target, FromSpec(target.gameObject, p.Name, prop.PropertyType, p.Value, chain));
                }
                else if (field != null)
                {
                    field.SetValue(target, FromSpec(target.gameObject, p.Name, field.FieldType, p.Value, chain));
                }
                else
                {
                    Debug.LogWarning("Prefab layout: " + target.GetType().Name + " has no field " + p.Name);
                }
            }
        }

        /// <summary>The value the file gives for a field of the type.</summary>
        static object FromSpec(GameObject owner, string name, Type type, JsonElement value, List<Component> chain)
        {
            var item = ItemType(type);
            if (item != null && typeof(Object).IsAssignableFrom(item))
            {
                var values = new List<object>();
                int count = value.ValueKind == JsonValueKind.Number ? value.GetInt32() : value.GetArrayLength();
                for (int i = 0; i < count; i++)
                {
                    var itemName = name + "[" + i + "]";
                    values.Add(value.ValueKind == JsonValueKind.Number ? Blank(owner, itemName, item, chain) : FromSpec(owner, itemName, item, value[i], chain));
                }
                return MakeList(type, item, values);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                switch (value.ValueKind)
                {
                    case JsonValueKind.Null:
                        return null;
                    case JsonValueKind.String when value.GetString() == "self":
                        return type == typeof(GameObject) ? owner : owner.GetComponent(type);
                    case JsonValueKind.String:
                        return Resources.Load(value.GetString(), type);
                }
                if (IsAsset(type))
                {
                    return Blank(owner, Has(value, "name", out var n) ? n.GetString() : name, type, chain);
                }
                return Build(owner, name, type, value, chain);
            }
            if (value.ValueKind == JsonValueKind.String)
            {
                return type.IsEnum ? Enum.Parse(type, value.GetString(), true) : value.GetString();
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            return type.IsEnum ? Enum.ToObject(type, value.GetInt64()) : Convert.ChangeType(value.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
        }

        static bool IsAsset(Type type) => type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(AudioClip);

        /// <summary>A blank for an unset field (null when it gets none).</summary>
        static object Blank(GameObject owner, string name, Type type, List<Component> chain)
        {
            var item = ItemType(type);
            if (item != null)
            {
                return typeof(Object).IsAssignableFrom(item) ? MakeList(type, item, new List<object>()) : null;
            }
            if (IsAsset(type))
            {
                return type == typeof(Sprite) ? Sprite.Blank(name) : type == typeof(AudioClip) ? AudioClip.Blank(name) : Texture2D.Blank(name);
            }
            if (typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type) && chain.Find(type.IsInstanceOfType) is Component ancestor)
            {
                return ancestor;
            }
            return type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) ? Build(owner, name, type, default, chain) : null;
        }

        /// <summary>A child named after the field, carrying the field's type, set up from its spec.</summary>
        static object Build(GameObject owner, string name, Type type, JsonElement spec, List<Component> chain)
        {
            if (chain.Count >= MaxDepth)
            {
                return null;
            }
            var child = NewChild(owner, name);
            var made = Fill(child, spec, type, chain);
            return typeof(Transform).IsAssignableFrom(type) ? child.transform : type == typeof(GameObject) ? child : made;
        }

        static Type ItemType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        static object MakeList(Type type, Type item, List<object> values)
        {
            var list = type.IsArray ? Array.CreateInstance(item, values.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < values.Count; i++)
            {
                if (type.IsArray)
                {
                    list[i] = values[i];
                }
                else
                {
                    list.Add(values[i]);
                }
            }
            return list;
        }
    }
}
