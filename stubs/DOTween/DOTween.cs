// Stand-in for the DOTween asset (DG.Tweening): float tweens, sequences and the UI/Transform
// shortcuts the launcher calls, advanced each frame by a hidden component using Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    /// <summary>
    /// Only five of DOTween's ease types exist in this stub.
    /// </summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InCubic,
        OutCubic
    }

    public abstract class Tween
    {
        internal float Duration;
        internal Ease EaseType = Ease.OutQuad;
        internal TweenCallback CompleteCallback;
        internal bool Playing = true;
        internal bool Done;
        float _elapsed;

        // Renders the tween at the given time (0..Duration) from its start.
        internal abstract void Render(float time);

        internal void Goto(float time)
        {
            if (Done)
            {
                return;
            }
            Render(Math.Min(time, Duration));
            if (time >= Duration)
            {
                Done = true;
                DOTween.Remove(this);
                CompleteCallback?.Invoke();
            }
        }

        internal void Advance(float deltaTime)
        {
            if (Playing)
            {
                _elapsed += deltaTime;
                Goto(_elapsed);
            }
        }

        // Stops the tween where it is; it never completes.
        public virtual void Kill()
        {
            // Kill takes no complete argument here, so it can never jump a tween to its end and
            // fire OnComplete the way DOTween's Kill(true) does.
            Done = true;
            DOTween.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> _begin;
        Action<float> _apply;

        // begin reads the start value when the tween first renders and returns the setter of progress 0..1.
        internal Tweener(float duration, Func<Action<float>> begin)
        {
            Duration = duration;
            _begin = begin;
            DOTween.Add(this);
        }

        internal override void Render(float time)
        {
            if (_apply == null)
            {
                _apply = _begin();
            }
            float p = Duration > 0 ? time / Duration : 1;
            switch (EaseType)
            {
                case Ease.InQuad: p = p * p; break;
                case Ease.OutQuad: p = p * (2 - p); break;
                case Ease.InCubic: p = p * p * p; break;
                case Ease.OutCubic: p = (p - 1) * (p - 1) * (p - 1) + 1; break;
            }
            _apply(p);
        }
    }

    public class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
        float _lastStart;

        internal Sequence()
        {
            DOTween.Add(this);
        }

        public Sequence Append(Tween t)
        {
            _lastStart = Duration;
            return Insert(Duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(_lastStart, t);
        }

        public Sequence AppendInterval(float interval)
        {
            _lastStart = Duration;
            Duration += interval;
            return this;
        }

        /// <summary>
        /// Insert is private here, while DOTween offers Insert(atPosition, tween) as a public call
        /// on a sequence.
        /// </summary>
        Sequence Insert(float at, Tween t)
        {
            // A nested tween is driven by its sequence only.
            DOTween.Remove(t);
            _items.Add(new KeyValuePair<float, Tween>(at, t));
            Duration = Math.Max(Duration, at + t.Duration);
            return this;
        }

        internal override void Render(float time)
        {
            foreach (var item in _items)
            {
                if (time >= item.Key)
                {
                    item.Value.Goto(time - item.Key);
                }
            }
        }

        public override void Kill()
        {
            base.Kill();
            foreach (var item in _items)
            {
                item.Value.Kill();
            }
        }
    }

    public static class DOTween
    {
        static DOTweenComponent _runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                float from = getter();
                return p => setter(from + (endValue - from) * p);
            });
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween t)
        {
            if (_runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<DOTweenComponent>();
            }
            _runner.Tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            if (_runner != null)
            {
                _runner.Tweens.Remove(t);
            }
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        internal readonly List<Tween> Tweens = new List<Tween>();

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in Tweens.ToArray())
            {
                if (t.Done)
                {
                    continue;
                }
                try
                {
                    t.Advance(dt);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose target fails is killed, the others go on.
                    Debug.LogWarning("DOTween: tween killed after an error: " + e.Message);
                    t.Kill();
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.CompleteCallback = action;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.Playing = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t.Playing = true;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float p)
        {
            return a + (b - a) * p;
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                Vector3 from = target.localScale;
                return p => target.localScale = new Vector3(Lerp(from.x, endValue.x, p), Lerp(from.y, endValue.y, p), Lerp(from.z, endValue.z, p));
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                Vector2 from = target.anchoredPosition;
                return p => target.anchoredPosition = new Vector2(Lerp(from.x, endValue.x, p), Lerp(from.y, endValue.y, p));
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                float from = target.color.a;
                return p =>
                {
                    Color c = target.color;
                    target.color = new Color(c.r, c.g, c.b, Lerp(from, endValue, p));
                };
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(duration, () =>
            {
                float from = target.alpha;
                return p => target.alpha = Lerp(from, endValue, p);
            });
        }

        // Types the text in from its start, character by character.
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            // There are no richTextEnabled or scramble options: tags in endValue are typed out
            // character by character, unlike DOTween, which by default keeps rich-text tags whole.
            return new Tweener(duration, () => p => target.text = endValue.Substring(0, (int)Math.Round(endValue.Length * p)));
        }
    }
}
