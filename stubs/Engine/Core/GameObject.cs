// Stand-in for UnityEngine.GameObject: components, active state with Awake/OnEnable/OnDisable through the hierarchy, tags, layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        bool m_Active = true;
        internal bool cAsset, cLive, cDying;
        /// <summary>
        /// layer and tag are plain fields with no checks. Unity rejects a layer outside 0 to 31 and
        /// throws when the tag being set is not defined in the project.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_Transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            AttachComponent(m_Transform);
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AttachComponent((Component)Activator.CreateInstance(t, true));
            Refresh();
        }
        internal GameObject(GameObject src, object _)
        {
            name = src.name; layer = src.layer; tag = src.tag; m_Active = src.m_Active;
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
        public bool CompareTag(string _tag) => tag == _tag;

        public void SetActive(bool value)
        {
            if (m_Active == value || cDestroyed) return;
            m_Active = value;
            Refresh();
        }

        bool ParentLive => m_Transform.m_Parent == null ? !cAsset : m_Transform.m_Parent.gameObject.cLive;
        internal void Refresh() { if (!cDestroyed) RefreshTree(ParentLive); }
        void RefreshTree(bool parentLive)
        {
            cLive = parentLive && m_Active && !cDying && !cAsset;
            foreach (Component c in m_Components.ToArray()) c.Refresh(cLive);
            foreach (Transform t in m_Transform.m_Children.ToArray())
                if (t.m_Parent == m_Transform) t.gameObject.RefreshTree(cLive);
        }

        internal void DestroyTree()
        {
            cDying = true;
            Refresh();
            CallDestroy();
            Transform p = m_Transform.m_Parent;
            if (p != null) p.m_Children.Remove(m_Transform);
        }
        void CallDestroy()
        {
            foreach (Component c in m_Components.ToArray()) c.DestroyComponent();
            foreach (Transform t in m_Transform.m_Children.ToArray()) t.gameObject.CallDestroy();
            cDestroyed = true;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineLoop.Register(c);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// RequireComponent attributes are not honoured here, so the components they name are not
        /// added, unlike Unity's AddComponent.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(m_Transform is RectTransform))
            {
                var rt = new RectTransform();
                m_Transform.MoveTo(rt);
                m_Components[0] = rt;
                rt.m_GameObject = this;
                m_Transform.cDestroyed = true;
                m_Transform = rt;
                EngineLoop.Register(rt);
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            c.Refresh(cLive);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components) if (c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_Components) if (c is T t) list.Add(t);
            foreach (Transform child in m_Transform.m_Children) child.gameObject.Collect(list, includeInactive);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool handled = false;
            if (!cDestroyed && cLive)
                foreach (Component c in m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.cDestroyed && Messages.Send(mb, methodName, value)) handled = true;
            if (!handled && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
        }
    }
}
