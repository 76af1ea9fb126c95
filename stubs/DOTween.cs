// Stand-in for DOTween (DG.Tweening), which no registry serves: only the calls that the project makes.
// Tweens advance linearly each frame through a behaviour of their own on a hidden object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal Action<float> apply;
        internal float duration;
        float elapsed;
        int loops = 1;
        TweenCallback onComplete;

        /// <summary>
        /// A count of -1 gives a single pass in this stub, since the decrement leaves it below one.
        /// DOTween instead loops forever on -1.
        /// </summary>
        public Tween SetLoops(int count) { loops = count; return this; }
        public Tween OnComplete(TweenCallback action) { onComplete = action; return this; }

        // true once the last loop has ended
        internal bool Advance(float dt)
        {
            elapsed += dt;
            if (elapsed < duration)
            {
                apply(elapsed / duration);
                return false;
            }
            apply(1);
            elapsed -= duration;
            if (--loops > 0)
            {
                return false;
            }
            onComplete?.Invoke();
            return true;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            return TweenRunner.Add(duration, p => target.position = start + (endValue - start) * p);
        }

        public static Tween DOColor(this Material target, Color endValue, float duration)
        {
            Color s = target.color;
            return TweenRunner.Add(duration, p => target.color = new Color(s.r + (endValue.r - s.r) * p, s.g + (endValue.g - s.g) * p, s.b + (endValue.b - s.b) * p, s.a + (endValue.a - s.a) * p));
        }
    }

    class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;
        readonly List<Tween> tweens = new List<Tween>();

        internal static Tween Add(float duration, Action<float> apply)
        {
            if (!instance)
            {
                instance = new GameObject("[DOTween]").AddComponent<TweenRunner>();
            }
            var tween = new Tween { duration = duration, apply = apply };
            instance.tweens.Add(tween);
            return tween;
        }

        void Update() => tweens.RemoveAll(tween => tween.Advance(Time.deltaTime));
    }
}
