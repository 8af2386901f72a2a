// Stand-in for the FMOD Studio Unity integration 1.10 (FMOD, FMOD.Studio, FMODUnity): silent, keeps instance state and parameters.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
    public struct VECTOR { public float x, y, z; }
    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING = 0, STOPPED = 2, STARTING = 3 }

    internal class EventState
    {
        public string path;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public bool released;
        public ATTRIBUTES_3D attributes;
    }

    public struct EventInstance
    {
        internal EventState handle;
        internal EventInstance(string _path) { handle = new EventState { path = _path }; }

        public bool hasHandle() { return handle != null; }
        public bool isValid() { return handle != null && !(handle.released && handle.state == PLAYBACK_STATE.STOPPED); }
        public void clearHandle() { handle = null; }
        RESULT Do(Action<EventState> _a) { if (!isValid()) return RESULT.ERR_INVALID_HANDLE; _a(handle); return RESULT.OK; }

        public RESULT start() { return Do(h => h.state = PLAYBACK_STATE.PLAYING); }
        /// <summary>
        /// Both modes stop at once; FMOD's ALLOWFADEOUT instead lets fade-outs and effect tails
        /// play, reporting STOPPING meanwhile.
        /// </summary>
        public RESULT stop(STOP_MODE mode) { return Do(h => h.state = PLAYBACK_STATE.STOPPED); }
        public RESULT release() { return Do(h => h.released = true); }
        public RESULT setParameterValue(string name, float value) { return Do(h => h.parameters[name] = value); }
        /// <summary>
        /// Any name works, an unset one reads 0 and finalvalue equals value; FMOD rejects unknown
        /// names and includes automation and modulation in finalvalue.
        /// </summary>
        public RESULT getParameterValue(string name, out float value, out float finalvalue)
        {
            float v = 0f;
            var r = Do(h => h.parameters.TryGetValue(name, out v));
            value = finalvalue = v;
            return r;
        }
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            instance = new ParameterInstance(isValid() ? handle : null, name);
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { return Do(h => h.attributes = attributes); }
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = isValid() ? handle.state : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription(handle != null ? handle.path : null);
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct EventDescription
    {
        readonly string path;
        internal EventDescription(string _path) { path = _path; }
        public RESULT getPath(out string path) { path = this.path; return this.path != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
    }

    public struct ParameterInstance
    {
        readonly EventState handle;
        readonly string name;
        internal ParameterInstance(EventState _handle, string _name) { handle = _handle; name = _name; }
        public RESULT setValue(float value) { if (handle == null) return RESULT.ERR_INVALID_HANDLE; handle.parameters[name] = value; return RESULT.OK; }
    }

    internal class BusState { public bool mute; }

    public struct Bus
    {
        readonly BusState handle;
        internal Bus(BusState _handle) { handle = _handle; }
        public RESULT setMute(bool mute) { handle.mute = mute; return RESULT.OK; }
    }
}

namespace FMODUnity
{
    using FMOD;
    using FMOD.Studio;

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, BusState> buses = new Dictionary<string, BusState>();

        /// <summary>
        /// Any path gives an instance; FMODUnity throws EventNotFoundException for an event not in
        /// the loaded banks.
        /// </summary>
        public static EventInstance CreateInstance(string path) { return new EventInstance(path); }

        /// <summary>
        /// Does nothing here; FMODUnity updates the instance's 3D attributes from the transform or
        /// rigidbody each frame.
        /// </summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody) { }

        public static Bus GetBus(string path)
        {
            BusState b;
            if (!buses.TryGetValue(path, out b)) buses[path] = b = new BusState();
            return new Bus(b);
        }
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) { return new VECTOR { x = vec.x, y = vec.y, z = vec.z }; }

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new ATTRIBUTES_3D { position = pos.ToFMODVector(), forward = Vector3.forward.ToFMODVector(), up = Vector3.up.ToFMODVector() };
        }

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            return new ATTRIBUTES_3D { position = transform.position.ToFMODVector(), forward = transform.forward.ToFMODVector(), up = transform.up.ToFMODVector() };
        }
    }
}
