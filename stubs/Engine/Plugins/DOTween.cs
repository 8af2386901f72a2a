// Stand-in for DOTween (DG.Tweening): tweens and sequences driven by the engine's frame clock through DOTween.Tick.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only these eases exist here; DOTween also has Flash, InFlash, OutFlash, InOutFlash and
    /// internal values, and accepts a custom curve or function as the ease.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    /// <summary>
    /// Only Fast is declared, so DOLocalRotate's mode argument changes nothing; DOTween also has
    /// FastBeyond360, WorldAxisAdd and LocalAxisAdd.
    /// </summary>
    public enum RotateMode { Fast }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        public static Sequence Sequence() { return Add(new Sequence()); }

        public static int KillAll(bool _complete = false)
        {
            var all = tweens.ToArray();
            foreach (var t in all) t.Kill(_complete);
            tweens.Clear();
            return all.Length;
        }

        internal static T Add<T>(T _t) where T : Tween { tweens.Add(_t); return _t; }
        internal static void Remove(Tween _t) { tweens.Remove(_t); }

        /// <summary>
        /// Tweens advance only when this is called with a frame's delta; DOTween itself updates
        /// them each frame from its own component, with options for unscaled, fixed or manual
        /// updates.
        /// </summary>
        internal static void Tick(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
                if (t.active && t.parent == null) t.Goto(t.position + deltaTime);
            tweens.RemoveAll(t => !t.active);
        }

        internal static float Evaluate(Ease _ease, float _x, float _s, float _p)
        {
            const float PI = (float)Math.PI, H = PI / 2f;
            if (_x <= 0f && _ease != Ease.InBack && _ease != Ease.InOutBack) return 0f;
            if (_x >= 1f) return 1f;
            switch (_ease)
            {
                case Ease.Linear: return _x;
                case Ease.InSine: return 1f - MathF.Cos(_x * H);
                case Ease.OutSine: return MathF.Sin(_x * H);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(PI * _x) - 1f);
                case Ease.InQuad: return _x * _x;
                // Unset always evaluates as OutQuad here; DOTween maps Unset to its configurable
                // default ease, which is OutQuad unless changed.
                case Ease.Unset:
                case Ease.OutQuad: return -_x * (_x - 2f);
                case Ease.InOutQuad: return _x < 0.5f ? 2f * _x * _x : -0.5f * ((2f * _x - 1f) * (2f * _x - 3f) - 1f);
                case Ease.InCubic: return _x * _x * _x;
                case Ease.OutCubic: { float y = _x - 1f; return y * y * y + 1f; }
                case Ease.InOutCubic: return _x < 0.5f ? 4f * _x * _x * _x : 0.5f * (MathF.Pow(2f * _x - 2f, 3f) + 2f);
                case Ease.InQuart: return MathF.Pow(_x, 4f);
                case Ease.OutQuart: return 1f - MathF.Pow(_x - 1f, 4f);
                case Ease.InOutQuart: return _x < 0.5f ? 8f * MathF.Pow(_x, 4f) : 1f - 8f * MathF.Pow(_x - 1f, 4f);
                case Ease.InQuint: return MathF.Pow(_x, 5f);
                case Ease.OutQuint: return MathF.Pow(_x - 1f, 5f) + 1f;
                case Ease.InOutQuint: return _x < 0.5f ? 16f * MathF.Pow(_x, 5f) : 0.5f * (MathF.Pow(2f * _x - 2f, 5f) + 2f);
                case Ease.InExpo: return MathF.Pow(2f, 10f * (_x - 1f));
                case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * _x);
                case Ease.InOutExpo: return _x < 0.5f ? 0.5f * MathF.Pow(2f, 20f * _x - 10f) : 0.5f * (2f - MathF.Pow(2f, -20f * _x + 10f));
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - _x * _x);
                case Ease.OutCirc: return MathF.Sqrt(1f - (_x - 1f) * (_x - 1f));
                case Ease.InOutCirc: return _x < 0.5f ? 0.5f * (1f - MathF.Sqrt(1f - 4f * _x * _x)) : 0.5f * (MathF.Sqrt(1f - MathF.Pow(2f * _x - 2f, 2f)) + 1f);
                case Ease.InElastic: return 1f - Elastic(1f - _x, _s, _p);
                case Ease.OutElastic: return Elastic(_x, _s, _p);
                case Ease.InOutElastic: return _x < 0.5f ? 0.5f * (1f - Elastic(1f - 2f * _x, _s, _p)) : 0.5f * (1f + Elastic(2f * _x - 1f, _s, _p));
                case Ease.InBack: return _x * _x * ((_s + 1f) * _x - _s);
                case Ease.OutBack: { float y = _x - 1f; return y * y * ((_s + 1f) * y + _s) + 1f; }
                case Ease.InOutBack:
                    { float s = _s * 1.525f, y = 2f * _x; if (y < 1f) return 0.5f * (y * y * ((s + 1f) * y - s)); y -= 2f; return 0.5f * (y * y * ((s + 1f) * y + s) + 2f); }
                case Ease.InBounce: return 1f - Bounce(1f - _x);
                case Ease.OutBounce: return Bounce(_x);
                case Ease.InOutBounce: return _x < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * _x)) : 0.5f * Bounce(2f * _x - 1f) + 0.5f;
            }
            return _x;
        }

        static float Elastic(float _x, float _a, float _p)
        {
            if (_x <= 0f) return 0f;
            if (_p == 0f) _p = 0.3f;
            float s;
            if (_a < 1f) { _a = 1f; s = _p / 4f; }
            else s = _p / (2f * (float)Math.PI) * MathF.Asin(1f / _a);
            return _a * MathF.Pow(2f, -10f * _x) * MathF.Sin((_x - s) * 2f * (float)Math.PI / _p) + 1f;
        }

        static float Bounce(float _x)
        {
            if (_x < 1f / 2.75f) return 7.5625f * _x * _x;
            if (_x < 2f / 2.75f) { _x -= 1.5f / 2.75f; return 7.5625f * _x * _x + 0.75f; }
            if (_x < 2.5f / 2.75f) { _x -= 2.25f / 2.75f; return 7.5625f * _x * _x + 0.9375f; }
            _x -= 2.625f / 2.75f; return 7.5625f * _x * _x + 0.984375f;
        }
    }

    /// <summary>
    /// Tweens here have no loops, no callbacks such as OnComplete and no Play, Pause or Restart,
    /// all of which DOTween offers.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal Sequence parent;
        internal bool active = true, started, complete;
        internal float position, delay, duration;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f, period;

        internal float Span { get { return delay + duration; } }

        protected virtual void Startup() { }
        protected abstract void Apply(float _time);
        internal virtual bool TargetGone { get { return target is UnityEngine.Object o && o == null; } }

        internal void Goto(float _position)
        {
            if (!active) return;
            if (TargetGone) { Kill(); return; }
            position = _position;
            if (position < delay) return;
            if (!started) { started = true; Startup(); }
            float t = position - delay;
            bool done = t >= duration;
            Apply(done ? duration : t);
            if (done && !complete)
            {
                complete = true;
                if (parent == null) { active = false; DOTween.Remove(this); }
            }
        }

        internal float Eased(float _time) { return duration <= 0f ? 1f : DOTween.Evaluate(ease, _time / duration, overshoot, period); }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Complete();
            active = false;
            DOTween.Remove(this);
        }

        public void Complete() { if (active) Goto(Span); }
        internal bool Alive { get { return parent != null ? parent.Alive : active && !complete; } }

        public YieldInstruction WaitForCompletion() { return new WaitForCompletionInstruction(this); }

        class WaitForCompletionInstruction : YieldInstruction
        {
            readonly Tween tween;
            public WaitForCompletionInstruction(Tween _t) { tween = _t; }
            protected internal override bool KeepWaiting { get { return tween.Alive; } }
        }
    }

    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;
        internal Tweener(object _target, float _duration, Action _startup, Action<float> _apply)
        {
            target = _target; duration = _duration; startup = _startup; apply = _apply;
        }
        protected override void Startup() { startup(); }
        protected override void Apply(float _time) { apply(Eased(_time)); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { ease = Ease.Linear; }
        internal override bool TargetGone { get { return false; } }

        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence PrependInterval(float interval) { Shift(interval); return this; }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Remove(t);
            t.parent = this;
            items.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.Span);
            return this;
        }

        void Shift(float _d)
        {
            for (int i = 0; i < items.Count; i++) items[i] = new KeyValuePair<float, Tween>(items[i].Key + _d, items[i].Value);
            duration += _d;
        }

        protected override void Apply(float _time)
        {
            float time = duration <= 0f ? _time : Eased(_time) * duration;
            foreach (var it in items.ToArray())
            {
                var t = it.Value;
                if (time < it.Key && !t.started) continue;
                if (t.TargetGone || (t.complete && time - it.Key >= t.Span)) continue;
                t.Goto(Math.Clamp(time - it.Key, 0f, t.Span));
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween { t.ease = ease; t.overshoot = amplitude; t.period = period; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(object _target, float _d, Func<Vector3> _get, Action<Vector3> _set, Vector3 _end)
        {
            Vector3 from = Vector3.zero;
            return DOTween.Add(new Tweener(_target, _d, () => from = _get(), f => _set(from + (_end - from) * f)));
        }

        static Tweener To(object _target, float _d, Func<float> _get, Action<float> _set, float _end)
        {
            float from = 0f;
            return DOTween.Add(new Tweener(_target, _d, () => from = _get(), f => _set(from + (_end - from) * f)));
        }

        static Tweener To(object _target, float _d, Func<Color> _get, Action<Color> _set, Color _end)
        {
            Color a = Color.white;
            return DOTween.Add(new Tweener(_target, _d, () => a = _get(),
                f => _set(new Color(a.r + (_end.r - a.r) * f, a.g + (_end.g - a.g) * f, a.b + (_end.b - a.b) * f, a.a + (_end.a - a.a) * f))));
        }

        static Tweener Rotate(object _target, float _d, Func<Quaternion> _get, Action<Quaternion> _set, Vector3 _end)
        {
            Vector3 from = Vector3.zero, to = _end;
            return DOTween.Add(new Tweener(_target, _d, () =>
            {
                from = _get().eulerAngles;
                to = new Vector3(from.x + Delta(from.x, _end.x), from.y + Delta(from.y, _end.y), from.z + Delta(from.z, _end.z));
            }, f => _set(Quaternion.Euler(from + (to - from) * f))));
        }

        static float Delta(float _a, float _b)
        {
            float d = (_b - _a) % 360f;
            if (d > 180f) d -= 360f; else if (d < -180f) d += 360f;
            return d;
        }

        static Vector3 WithX(Vector3 v, float x) { v.x = x; return v; }
        static Vector3 WithY(Vector3 v, float y) { v.y = y; return v; }

        /// <summary>
        /// The snapping argument is ignored here; in DOTween, true rounds the tweened values to
        /// whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return To(target, duration, () => target.position, v => target.position = v, endValue); }
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        { return To(target, duration, () => target.position.x, x => target.position = WithX(target.position, x), endValue); }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        { return To(target, duration, () => target.position.y, y => target.position = WithY(target.position, y), endValue); }
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        { return To(target, duration, () => target.localPosition, v => target.localPosition = v, endValue); }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        { return To(target, duration, () => target.localPosition.y, y => target.localPosition = WithY(target.localPosition, y), endValue); }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        { return To(target, duration, () => target.localScale, v => target.localScale = v, endValue); }
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        { return DOScale(target, new Vector3(endValue, endValue, endValue), duration); }
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        { return Rotate(target, duration, () => target.localRotation, q => target.localRotation = q, endValue); }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        { return To(target, duration, () => target.color, c => target.color = c, endValue); }
    }
}
