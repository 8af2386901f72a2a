// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: per-component lifecycle state and coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool cAwoken, cLive, cStarted;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.m_Transform;
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        /// <summary>
        /// Comparing with an undefined tag just gives false in this stub. Unity instead logs an
        /// error that the tag is not defined.
        /// </summary>
        public bool CompareTag(string _tag) => m_GameObject.tag == _tag;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);

        protected internal virtual void OnCloned(Dictionary<Object, Object> map) { }
        protected internal virtual void OnEnableInternal() { }
        protected internal virtual void OnDisableInternal() { }
        internal virtual bool SelfEnabled => true;

        internal virtual void ResetForClone(GameObject go) { m_GameObject = go; cAwoken = cLive = cStarted = false; }

        internal void Refresh(bool goLive)
        {
            if (cDestroyed) return;
            if (goLive && !cAwoken)
            {
                cAwoken = true;
                if (this is MonoBehaviour) Messages.Call(this, "Awake");
                goLive = m_GameObject.cLive;
                if (cDestroyed) return;
            }
            bool want = goLive && SelfEnabled;
            if (want != cLive)
            {
                cLive = want;
                if (want) { OnEnableInternal(); if (this is MonoBehaviour) Messages.Call(this, "OnEnable"); }
                else { OnDisableInternal(); if (this is MonoBehaviour) Messages.Call(this, "OnDisable"); }
            }
            if (!m_GameObject.cLive && this is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal void DestroyComponent()
        {
            if (cDestroyed) return;
            if (cLive)
            {
                cLive = false;
                OnDisableInternal();
                if (this is MonoBehaviour) Messages.Call(this, "OnDisable");
            }
            if (this is MonoBehaviour mb) { mb.StopAllCoroutines(); if (cAwoken) Messages.Call(this, "OnDestroy"); }
            OnDestroyInternal();
            cDestroyed = true;
            if (!(this is Transform)) m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal override bool SelfEnabled => m_Enabled;
        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled == value) return; m_Enabled = value; if (m_GameObject != null) Refresh(m_GameObject.cLive); }
        }
        public bool isActiveAndEnabled => cLive;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> cRoutines;

        internal override void ResetForClone(GameObject go) { base.ResetForClone(go); cRoutines = null; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (m_GameObject == null || !m_GameObject.cLive || cDestroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (m_GameObject != null ? m_GameObject.name : "?") + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            (cRoutines ??= new List<Coroutine>()).Add(c);
            Coroutines.Start(c);
            return c;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            if (cRoutines == null) return;
            foreach (Coroutine c in cRoutines.ToArray()) if (c.root == routine) c.Stop();
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.host == this) routine.Stop(); }
        public void StopAllCoroutines()
        {
            if (cRoutines == null || cRoutines.Count == 0) return;
            foreach (Coroutine c in cRoutines.ToArray()) c.Stop();
        }
    }
}
