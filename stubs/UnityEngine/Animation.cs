// Stand-in for the engine's animator and animation curves: plain, just what the plug-in calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // The states whose animation carries a fire curve, read as "<state>.fire" (the game's model sets them).
        [SerializeField]
        internal string[] fireCurveStates = Array.Empty<string>();

        // Each fire curve's last play: when its state started and how long it lasts.
        private readonly Dictionary<string, (float start, float duration)> fireCurves = new Dictionary<string, (float start, float duration)>();

        // The share of its state's duration after which a fire curve rises.
        private const float fireShare = 0.5f;

        // A fire curve reads 0 when its state starts playing and 1 once the state has played its share.
        public float GetFloat(string name)
        {
            return fireCurves.TryGetValue(name, out var play) && Time.time - play.start >= play.duration * fireShare ? 1f : 0f;
        }

        // A state the game's code asked this animator to play; a fresh play starts its fire curve again.
        internal void Play(string state, float duration)
        {
            if (Array.IndexOf(fireCurveStates, state) >= 0)
            {
                fireCurves[state + ".fire"] = (Time.time, duration);
            }
        }
    }

    [Serializable]
    internal struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        internal Keyframe[] keys = Array.Empty<Keyframe>();

        // Eased at both ends (EaseInOut) instead of straight.
        [SerializeField]
        private bool eased;

        private AnimationCurve()
        {
        }

        internal AnimationCurve(Keyframe start, Keyframe end, bool eased)
        {
            keys = new[] { start, end };
            this.eased = eased;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd), false);
        }

        // Smoothstep between the two keys.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd), true);
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1];
                Keyframe b = keys[i];
                if (time <= b.time)
                {
                    float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                    if (eased)
                    {
                        t = t * t * (3f - 2f * t);
                    }
                    return a.value + (b.value - a.value) * t;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
