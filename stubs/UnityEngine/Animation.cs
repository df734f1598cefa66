// Stand-in for the engine's animator and animation curves: plain, just what the plug-in calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        // The last state asked for (plain data: nothing is animated).
        public string layerName { get; private set; }
        public string stateName { get; private set; }
        public float stateDuration { get; private set; }
        public float transitionDuration { get; private set; }

        // Float parameters: GetFloat returns what SetFloat (the game's part, as an animation would) last set.
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        // Records the state the game's code asked this animator to play.
        internal void Play(string layer, string state, float duration, float transition)
        {
            layerName = layer;
            stateName = state;
            stateDuration = duration;
            transitionDuration = transition;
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
