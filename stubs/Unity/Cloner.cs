// Stand-in for Unity's Instantiate: copies a GameObject tree with its components the way Unity's
// serializer does (public and [SerializeField] fields, arrays, lists and [Serializable] classes), and
// points every reference into the original tree at the matching part of the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaximumDepth = 10;
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object asset = (Object)CopyObject(original, map, 0, true);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            GameObject copy = CloneTree(source, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component component) CopyFields(component, pair.Value, component.GetType(), map, 0);
            }
            copy.name = source.name + "(Clone)";
            // When isPrefab is set on the source, the copy is made active even if the source is
            // inactive. Unity's copy keeps the original's active state.
            copy.activeSelfFlag = source.activeSelfFlag || source.isPrefab;

            Transform t = copy.transform;
            if (parent != null)
            {
                t.parentInternal = parent;
                parent.children.Add(t);
                copy.sceneData = null;
            }
            else
            {
                Scenes.AddRoot(copy, Scenes.SceneForNewObjects);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null && worldPositionStays)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            Engine.Activate(copy);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(true) { name = source.name, tag = source.tag, activeSelfFlag = source.activeSelfFlag };
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentInternal = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>Copies the serialized fields of source into target, declared type by declared type.</summary>
        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour)) continue;
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || field.IsLiteral) continue;
                    if (t == typeof(Transform) && (field.Name == "parentInternal" || field.Name == "children")) continue;
                    if (!engineType && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))) continue;
                    if (!engineType && !IsSerializable(field.FieldType)) continue;
                    field.SetValue(target, CopyValue(field.GetValue(source), map, depth, engineType));
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            // Any struct passes here, while Unity serializes a custom struct only when it is
            // marked [Serializable]. A field of an unmarked struct is copied here, where Unity
            // would not copy it.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            if (type.Assembly == typeof(Object).Assembly) return !typeof(Delegate).IsAssignableFrom(type);
            return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type);
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth, bool engineType)
        {
            // Structs come back as they are, so an object reference inside a serializable struct
            // still points into the original tree. Unity's Instantiate remaps such references to
            // the matching part of the copy.
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out object inTree) ? inTree : o;
            if (value is Delegate d) return CopyDelegate(d, map);
            // A plain class instance reached twice gets one shared copy here. Unity's serializer,
            // without [SerializeReference], writes each occurrence on its own, so Unity's copy
            // holds separate objects.
            if (map.TryGetValue(value, out object done)) return done;
            if (depth >= MaximumDepth) return null;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1, engineType), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                map[value] = copy;
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1, engineType));
                return copy;
            }
            if (!engineType && !IsSerializable(value.GetType())) return value;
            return CopyObject(value, map, depth + 1, engineType);
        }

        private static object CopyObject(object value, Dictionary<object, object> map, int depth, bool engineType)
        {
            // The copy takes the value's runtime type. Without [SerializeReference], Unity writes
            // a plain class field by its declared type, so a derived instance would come back as
            // the base class.
            object copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
            map[value] = copy;
            bool allFields = engineType || value is Object;
            for (Type t = value.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                {
                    if (field.IsLiteral) continue;
                    bool serialized = !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField)));
                    object v = field.GetValue(value);
                    field.SetValue(copy, allFields || t.Assembly == typeof(Object).Assembly || serialized ? CopyValue(v, map, depth, true) : v);
                }
            }
            return copy;
        }

        /// <summary>A delegate whose target lies in the copied tree is bound to the matching copy.</summary>
        private static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate copy = single;
                if (single.Target != null && map.TryGetValue(single.Target, out object target))
                {
                    copy = Delegate.CreateDelegate(single.GetType(), target, single.Method);
                }
                result = Delegate.Combine(result, copy);
            }
            return result;
        }
    }
}
