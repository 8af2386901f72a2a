// Stand-in for UnityEngine.Object: identity, fake null after destruction, Instantiate (deep tree copy) and DestroyImmediate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        int m_InstanceID = ++s_NextId;
        string m_Name = "";
        internal bool cDestroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public int GetInstanceID() => m_InstanceID;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.cDestroyed;
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && cDestroyed;
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal Object CloneRaw()
        {
            var o = (Object)MemberwiseClone();
            o.m_InstanceID = ++s_NextId;
            o.cDestroyed = false;
            return o;
        }
        protected internal virtual Object CloneAsset() => CloneRaw();
        protected internal virtual void OnDestroyInternal() { }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, null);
            if (original is Component c) { var map = new Dictionary<Object, Object>(); CloneGameObject(c.gameObject, null, map); return map[c]; }
            var clone = original.CloneAsset();
            clone.name = original.name + "(Clone)";
            return clone;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return Instantiate(original);
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneGameObject(src, t => { t.m_LocalPosition = position; t.m_LocalRotation = rotation; }, map);
            return original is Component ? map[original] : clone;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        static GameObject CloneGameObject(GameObject src, Action<Transform> place, Dictionary<Object, Object> map = null)
        {
            map = map ?? new Dictionary<Object, Object>();
            Transform st = src.transform;
            GameObject root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            Transform rt = root.transform;
            rt.m_LocalPosition = st.position; rt.m_LocalRotation = st.rotation; rt.m_LocalScale = st.localScale;
            place?.Invoke(rt);
            // The clone starts as a MemberwiseClone, so every field carries over, private
            // non-serialized ones included, while Unity's Instantiate copies only serialized
            // fields. After that, lists, arrays and [Serializable] objects are copied, with
            // references into the cloned tree remapped, and other reference fields stay shared
            // with the original.
            var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var kv in map)
                if (kv.Value is Component cc) Remap(cc, map, seen);
            foreach (var kv in map)
                if (kv.Value is Component cc && !cc.cDestroyed) cc.OnCloned(map);
            root.Refresh();
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src, null);
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                var cc = (Component)c.CloneRaw();
                cc.ResetForClone(go);
                if (cc is Transform t) { t.m_Children = new List<Transform>(); t.m_Parent = null; go.m_Transform = t; }
                go.m_Components.Add(cc);
                map[c] = cc;
                EngineLoop.Register(cc);
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] FieldsOf(Type t)
        {
            if (s_Fields.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type x = t; x != null && x != typeof(Object) && x.Assembly != typeof(object).Assembly; x = x.BaseType)
                if (!IsCoreType(x))
                    foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.FieldType.IsValueType && f.FieldType != typeof(string)) list.Add(f);
            return s_Fields[t] = list.ToArray();
        }
        static bool IsCoreType(Type x) => x == typeof(Component) || x == typeof(Behaviour) || x == typeof(MonoBehaviour) || x == typeof(Transform) || x == typeof(RectTransform);

        static void Remap(object target, Dictionary<Object, Object> map, Dictionary<object, object> seen)
        {
            foreach (var f in FieldsOf(target.GetType()))
            {
                object v = f.GetValue(target);
                object nv = Copy(v, map, seen);
                if (!ReferenceEquals(v, nv)) f.SetValue(target, nv);
            }
        }

        static object Copy(object v, Dictionary<Object, Object> map, Dictionary<object, object> seen)
        {
            if (v == null || v is string || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : v;
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (seen.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                seen[v] = na;
                Type et = t.GetElementType();
                if (!et.IsValueType && et != typeof(string))
                    for (int i = 0; i < na.Length; i++) na.SetValue(Copy(na.GetValue(i), map, seen), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t, v);
                seen[v] = nl;
                for (int i = 0; i < nl.Count; i++) nl[i] = Copy(nl[i], map, seen);
                return nl;
            }
            if (t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false))
            {
                object c = CloneObj(v);
                seen[v] = c;
                Remap(c, map, seen);
                return c;
            }
            return v;
        }
        static readonly MethodInfo s_Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object CloneObj(object v) => s_Clone.Invoke(v, null);

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            // A Transform passed here destroys its whole GameObject, whereas Unity refuses to
            // destroy a Transform and logs an error.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) DestroyImmediate(t.gameObject);
            else if (obj is Component c) c.DestroyComponent();
            else { obj.OnDestroyInternal(); obj.cDestroyed = true; }
        }
    }
}
