// Stand-in for DOTween: tweens and sequences that move values over time, advanced by the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    public delegate void TweenCallback();

    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutCubic, InBack, OutBack, InBounce, OutBounce, OutElastic }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween {
        internal object target, id;
        internal float delay, duration, elapsed, waited;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, speedBased, unscaled, nested, started, completed, killed;
        internal TweenCallback onStart, onComplete;

        internal Tween() { DOTween.Add(this); }

        // Time played since the delay, across loops.
        public float fullPosition { get { return elapsed; } set { Goto(value); } }
        public bool IsComplete() { return completed; }
        public void Kill(bool complete = false) {
            if (killed) return;
            if (complete && loops >= 0 && !completed) Goto(duration * loops);
            killed = true;
        }

        internal void Step(float deltaTime) {
            if (!started) {
                waited += deltaTime;
                if (waited < delay) return;
                deltaTime = waited - delay;
            }
            Goto(elapsed + deltaTime);
        }

        internal void Goto(float position) {
            if (!started) {
                started = true;
                Setup();
                onStart?.Invoke();
            }
            float total = loops < 0 ? float.MaxValue : duration * loops;
            elapsed = position >= total - 1E-5f ? total : Mathf.Max(0f, position);
            float local = elapsed;
            int loop = 0;
            if (duration > 0f) {
                loop = elapsed >= total ? loops - 1 : (int)(elapsed / duration);
                local = elapsed - loop * duration;
            }
            Render(loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - local : local);
            if (elapsed >= total && !completed && !killed) {
                completed = true;
                onComplete?.Invoke();
            }
        }

        internal abstract void Setup();
        internal abstract void Render(float position);
        internal virtual bool TargetGone() { return target is UnityEngine.Object o && o == null; }
    }

    // A tween of up to four numbers (a float, vector or colour) read and written through a getter and a setter.
    public sealed class Tweener : Tween {
        readonly Func<Vector4> getter;
        readonly Action<Vector4> setter;
        Vector4 from, end;
        internal bool shortAngles;
        internal Func<float, Vector4> wave;

        internal Tweener(object target, Func<Vector4> getter, Action<Vector4> setter, Vector4 end, float duration) {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
        }

        internal override void Setup() {
            from = getter();
            if (relative) end = Sum(from, end, 1f);
            if (shortAngles) {
                Vector4 d = Sum(end, from, -1f);
                end = Sum(from, new Vector4(Mathf.Repeat(d.x + 180f, 360f) - 180f, Mathf.Repeat(d.y + 180f, 360f) - 180f, Mathf.Repeat(d.z + 180f, 360f) - 180f, 0f), 1f);
            }
            if (speedBased) {
                Vector4 d = Sum(end, from, -1f);
                duration = Mathf.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z + d.w * d.w) / duration;
            }
        }

        internal override void Render(float position) {
            float t = duration > 0f ? position / duration : 1f;
            setter(wave != null ? Sum(from, wave(t), 1f) : Sum(from, Sum(end, from, -1f), Evaluate(ease, t)));
        }

        static Vector4 Sum(Vector4 a, Vector4 b, float k) { return new Vector4(a.x + b.x * k, a.y + b.y * k, a.z + b.z * k, a.w + b.w * k); }

        static float Evaluate(Ease e, float t) {
            const float s = 1.70158f;
            switch (e) {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 3f) / 2f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.OutElastic: return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * Mathf.PI * 2f / 3f) + 1f;
                default: return t * (2f - t);
            }
        }

        static float Bounce(float t) {
            const float k = 7.5625f, d = 2.75f;
            if (t < 1f / d) return k * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return k * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return k * t * t + 0.9375f; }
            t -= 2.625f / d;
            return k * t * t + 0.984375f;
        }
    }

    // Nested tweens and callbacks placed on one timeline; the sequence plays them, they don't run on their own.
    public sealed class Sequence : Tween {
        class Entry {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }
        readonly List<Entry> entries = new List<Entry>();

        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence AppendInterval(float interval) {
            duration += interval;
            return this;
        }
        public Sequence Insert(float atPosition, Tween t) {
            t.nested = true;
            entries.Add(new Entry { at = atPosition + t.delay, tween = t });
            duration = Mathf.Max(duration, atPosition + t.delay + t.duration * Mathf.Max(1, t.loops));
            return this;
        }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) {
            entries.Add(new Entry { at = atPosition, callback = callback });
            duration = Mathf.Max(duration, atPosition);
            return this;
        }

        internal override void Setup() { }

        internal override void Render(float position) {
            foreach (Entry e in entries) {
                if (killed) return;
                if (e.callback != null) {
                    if (!e.fired && position >= e.at - 1E-5f) {
                        e.fired = true;
                        e.callback();
                    }
                } else if (e.tween.started || position >= e.at) {
                    e.tween.Goto(position - e.at);
                }
            }
        }

        internal override bool TargetGone() { return entries.Exists(e => e.tween != null && e.tween.TargetGone()); }
    }

    public static class DOTween {
        static readonly List<Tween> tweens = new List<Tween>();

        // Hooked once; Engine.Reset drops the tweens of the run before.
        static DOTween() { Engine.TweensStep += Update; }
        internal static void Reset() { tweens.Clear(); }

        internal static void Add(Tween t) { tweens.Add(t); }

        static void Update() {
            foreach (Tween t in tweens.ToArray()) {
                if (t.killed || t.nested) continue;
                try {
                    if (t.TargetGone()) t.killed = true;
                    else t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                } catch (Exception e) {
                    Debug.LogException(e);
                    t.killed = true;
                }
                if (t.completed) t.killed = true;
            }
            tweens.RemoveAll(t => t.killed || t.nested);
        }

        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) {
            return new Tweener(null, () => { Color c = getter(); return new Vector4(c.r, c.g, c.b, c.a); },
                v => setter(new Color(v.x, v.y, v.z, v.w)), new Vector4(endValue.r, endValue.g, endValue.b, endValue.a), duration);
        }

        // Kills the running tweens (not those inside a sequence) with this target or id.
        public static void Kill(object targetOrId, bool complete = false) {
            foreach (Tween t in tweens.ToArray()) {
                if (targetOrId != null && !t.nested && (t.target == targetOrId || t.id == targetOrId)) t.Kill(complete);
            }
        }
    }

    public static class DOVirtual {
        // Delayed calls ignore Time.timeScale, as DOTween's do by default.
        public static Tween DelayedCall(float delay, TweenCallback callback) {
            return DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(true);
        }
    }

    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetSpeedBased<T>(this T t) where T : Tween { t.speedBased = true; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}

namespace DG.Tweening.Plugins.Core {
    // Named by a using directive in src/; nothing in it is called.
    internal static class Unused { }
}
