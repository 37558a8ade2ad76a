// Stand-in for DOTween: a tween moves no value; it completes after its duration of game time and then calls back.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onPlay;
        public TweenCallback onKill;

        internal float duration;
        internal bool independentUpdate;
        internal float elapsed;
        internal bool playing, complete, killed;

        internal Tween()
        {
        }

        internal void Play()
        {
            if (killed || playing || complete) return;
            playing = true;
            Call(onPlay);
        }

        internal void Pause()
        {
            playing = false;
        }

        internal void Rewind()
        {
            if (killed) return;
            playing = false;
            complete = false;
            elapsed = 0;
        }

        internal void Restart()
        {
            if (killed) return;
            Rewind();
            Play();
        }

        internal void Complete()
        {
            if (killed || complete) return;
            playing = false;
            complete = true;
            Call(onComplete);
        }

        internal void Kill(bool complete)
        {
            if (killed) return;
            if (complete) Complete();
            killed = true;
            TweenManager.tweens.Remove(this);
            Call(onKill);
        }

        internal void Advance(float scaled, float unscaled)
        {
            // There are no loops here, so reaching the duration always completes the tween, while
            // DOTween can repeat it for its loop count first.
            elapsed += independentUpdate ? unscaled : scaled;
            if (elapsed >= duration) Complete();
        }

        private static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Player.LogException(e);
            }
        }
    }

    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static void Update(float scaled, float unscaled)
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.playing && !t.killed) t.Advance(scaled, unscaled);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        // Replaces the earlier callback, as DOTween does.
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onPlay = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            t.Play();
            return t;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            t.Kill(complete);
        }

        /// <summary>
        /// includeDelay is ignored in this stub, since these tweens have no delay, while DOTween
        /// can leave a tween's delay in place when it is false.
        /// </summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            t.Rewind();
        }
    }

    public abstract class ABSAnimationComponent : MonoBehaviour
    {
        [NonSerialized] public Tween tween;
        public UnityEvent onPlay = new UnityEvent();
        public UnityEvent onComplete = new UnityEvent();
    }

    // Settings come from the view: id, duration, isIndependentUpdate (runs while Time.timeScale is 0), and
    // onPlay / onComplete naming the id of a tween of the view to restart.
    public class DOTweenAnimation : ABSAnimationComponent
    {
        public string id = "";
        public float duration;
        public bool isIndependentUpdate;
        public bool isActive = true;

        private void Awake()
        {
            if (!isActive) return;
            // Unlike a DOTweenAnimation with autoPlay set, which starts by itself, the tween is
            // created stopped here and runs only after DOPlay, DOPlayById or DORestartById.
            tween = new Tween { duration = duration, independentUpdate = isIndependentUpdate };
            tween.onPlay = onPlay.Invoke;
            tween.onComplete = onComplete.Invoke;
            TweenManager.tweens.Add(tween);
        }

        private void OnDestroy()
        {
            tween?.Kill(false);
        }

        private IEnumerable<Tween> TweensOnObject(string withId)
        {
            foreach (var a in GetComponents<DOTweenAnimation>())
            {
                if (a.tween != null && (withId == null || a.id == withId)) yield return a.tween;
            }
        }

        public void DOPlay()
        {
            foreach (var t in TweensOnObject(null)) t.Play();
        }

        public void DOPause()
        {
            foreach (var t in TweensOnObject(null)) t.Pause();
        }

        public void DORewind()
        {
            foreach (var t in TweensOnObject(null)) t.Rewind();
        }

        public void DOPlayById(string id)
        {
            foreach (var t in TweensOnObject(id)) t.Play();
        }

        public void DORestartById(string id)
        {
            foreach (var t in TweensOnObject(id)) t.Restart();
        }
    }
}
