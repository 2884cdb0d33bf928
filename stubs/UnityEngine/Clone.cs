// Stand-in for Unity's Instantiate: clones a GameObject hierarchy with new component instances, copies serialized
// fields (public or [SerializeField], not static, not [NonSerialized]) and points references into the cloned
// hierarchy at the clones. The stand-ins' own components (this assembly) copy all their fields but [NonSerialized].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    static class Clone {
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            Engine.BeginBuild();
            try {
                GameObject root = CloneObject(srcRoot, map);
                root.name = srcRoot.name + "(Clone)";
                var pairs = new List<KeyValuePair<Object, Object>>(map);
                foreach (var p in pairs) {
                    if (p.Key is Component c && !(p.Key is Transform)) CopyFields(c, p.Value, map);
                    else if (p.Key is Transform t) ((Transform)p.Value).CopyLocal(t);
                }
                Transform rt = root.transform;
                rt.localPosition = srcRoot.transform.position;
                rt.localRotation = srcRoot.transform.rotation;
                if (pos.HasValue) {
                    rt.SetParent(parent, false);
                    rt.position = pos.Value;
                    rt.rotation = rot.Value;
                } else if (parent != null) {
                    rt.SetParent(parent, worldStays);
                    if (!worldStays) {
                        rt.localPosition = srcRoot.transform.localPosition;
                        rt.localRotation = srcRoot.transform.localRotation;
                    }
                }
                return map[original];
            } finally {
                Engine.EndBuild();
            }
        }

        static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map) {
            GameObject go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.active = src.active;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components) {
                if (c is Transform || c.destroyed) continue;
                Component clone = go.AttachComponent(c.GetType());
                clone.enabledFlag = c.enabledFlag;
                map[c] = clone;
                Engine.ComponentAdded(clone);
            }
            foreach (Transform child in src.transform.children) {
                GameObject childClone = CloneObject(child.gameObject, map);
                childClone.transform.parentTransform = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }

        static FieldInfo[] Fields(Type type) {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
                bool own = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsNotSerialized || f.IsInitOnly && !own) continue;
                    if (own || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            }
            result = list.ToArray();
            fieldCache[type] = result;
            return result;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map) {
            foreach (FieldInfo f in Fields(src.GetType())) {
                object v = Copy(f.GetValue(src), f.FieldType, map, 0);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object Copy(object value, Type type, Dictionary<Object, Object> map, int depth) {
            if (value == null) return null;
            if (value is Object o) {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type vt = value.GetType();
            if (vt.IsValueType || value is string) return value;
            if (depth > 8 || value is Delegate) return Skip;
            if (value is Array arr) {
                Type et = vt.GetElementType();
                Array copy = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) {
                    object e = Copy(arr.GetValue(i), et, map, depth + 1);
                    if (e != Skip) copy.SetValue(e, i);
                }
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
                Type et = vt.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value) {
                    object e = Copy(item, et, map, depth + 1);
                    copy.Add(e == Skip ? null : e);
                }
                return copy;
            }
            if (vt.IsSerializable && !(value is IEnumerable)) {
                object copy = RuntimeHelpers.GetUninitializedObject(vt);
                CopyFields(value, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
