// Stand-in for DOTween's shortcut extensions (DO* on engine types): each makes a tween of one value of its target.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public static class ShortcutExtensions {
        static Vector4 V(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
        static Vector3 V3(Vector4 v) { return new Vector3(v.x, v.y, v.z); }

        static Tweener To(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) {
            return new Tweener(target, () => V(getter()), v => setter(V3(v)), V(endValue), duration);
        }
        static Tweener To(object target, Func<float> getter, Action<float> setter, float endValue, float duration) {
            return new Tweener(target, () => new Vector4(getter(), 0f, 0f, 0f), v => setter(v.x), new Vector4(endValue, 0f, 0f, 0f), duration);
        }

        // Punch and shake: an oscillation around the start value that dies out by the end.
        static Tweener Oscillate(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 amount, float duration, int vibrato, float elasticity) {
            Tweener t = To(target, getter, setter, Vector3.zero, duration);
            t.wave = x => {
                float s = Mathf.Sin(Mathf.PI * vibrato * x);
                return V(amount * ((s < 0f ? s * elasticity : s) * (1f - x)));
            };
            return t;
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) {
            return To(t, () => t.position, v => t.position = v, endValue, duration);
        }
        public static Tweener DOMoveY(this Transform t, float endValue, float duration) {
            return To(t, () => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue, duration);
        }
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) {
            return To(t, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), endValue, duration);
        }
        // Moves by an offset, adding only its own change so other tweens on the position still apply.
        public static Tweener DOBlendableMoveBy(this Transform t, Vector3 byValue, float duration) {
            Vector3 last = Vector3.zero;
            return To(t, () => last = Vector3.zero, v => {
                t.position += v - last;
                last = v;
            }, byValue, duration);
        }
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) {
            return To(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        }
        public static Tweener DOScale(this Transform t, float endValue, float duration) {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) {
            return To(t, () => t.localScale.y, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z), endValue, duration);
        }
        public static Tweener DOScaleZ(this Transform t, float endValue, float duration) {
            return To(t, () => t.localScale.z, z => t.localScale = new Vector3(t.localScale.x, t.localScale.y, z), endValue, duration);
        }
        // Euler angles are interpolated; Fast turns the short way to the end rotation, FastBeyond360 goes the whole way.
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            Tweener tw = To(t, () => t.eulerAngles, v => t.rotation = Quaternion.Euler(v), endValue, duration);
            tw.shortAngles = mode == RotateMode.Fast;
            return tw;
        }
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            Tweener tw = To(t, () => t.localEulerAngles, v => t.localRotation = Quaternion.Euler(v), endValue, duration);
            tw.shortAngles = mode == RotateMode.Fast;
            return tw;
        }
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity) {
            return Oscillate(t, () => t.localScale, v => t.localScale = v, punch, duration, vibrato, elasticity);
        }
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration) {
            return To(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) {
            return new Tweener(g, () => new Vector4(g.color.r, g.color.g, g.color.b, g.color.a),
                v => g.color = new Color(v.x, v.y, v.z, v.w), new Vector4(endValue.r, endValue.g, endValue.b, endValue.a), duration);
        }
        public static Tweener DOFade(this Graphic g, float endValue, float duration) {
            return To(g, () => g.color.a, a => g.color = new Color(g.color.r, g.color.g, g.color.b, a), endValue, duration);
        }
        public static Tweener DOFillAmount(this Image i, float endValue, float duration) {
            return To(i, () => i.fillAmount, v => i.fillAmount = v, endValue, duration);
        }
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) {
            return To(g, () => g.alpha, a => g.alpha = a, endValue, duration);
        }

        public static Tweener DOMove(this Rigidbody r, Vector3 endValue, float duration) {
            return To(r, () => r.position, v => r.position = v, endValue, duration);
        }
        public static Tweener DOFloat(this Material m, float endValue, string property, float duration) {
            return To(m, () => m.GetFloat(property), v => m.SetFloat(property, v), endValue, duration);
        }
        // Shakes the camera's local position in its x and y; randomness is not modelled, the shake always fades out.
        public static Tweener DOShakePosition(this Camera c, float duration, float strength, int vibrato, float randomness, bool fadeOut) {
            Transform t = c.transform;
            return Oscillate(c, () => t.localPosition, v => t.localPosition = v, new Vector3(strength, strength, 0f), duration, vibrato, 1f);
        }

        public static void DOKill(this Component c, bool complete = false) { DOTween.Kill(c, complete); }
    }
}
