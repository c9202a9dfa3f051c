// Stand-in for the Unity engine's legacy animation (UnityEngine.Animation and clips): it keeps the
// clips and curves it is given and advances the playing state's time; it poses no bones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> list = new List<Keyframe>();
        public AnimationCurve(params Keyframe[] keys) { foreach (var k in keys) AddKey(k); }
        public Keyframe[] keys
        {
            get { return list.ToArray(); }
            set { list.Clear(); foreach (var k in value) AddKey(k); }
        }
        public int AddKey(Keyframe k)
        {
            // A key at a time that is already present goes in after the existing key; Unity
            // refuses such a key and returns -1.
            int i = list.FindIndex(x => x.time > k.time);
            if (i < 0) i = list.Count;
            list.Insert(i, k);
            return i;
        }
    }

    public class AnimationClip : Object
    {
        public bool legacy;
        public float frameRate = 60f;
        public WrapMode wrapMode;
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();

        public float length { get { return curves.Count == 0 ? 0f : curves.Max(c => c.curve.keys.Length == 0 ? 0f : c.curve.keys.Last().time); } }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // A null curve is stored here like any other; Unity removes the curve instead.
            // Matching also ignores type, which Unity includes in the match.
            curves.RemoveAll(c => c.path == relativePath && c.property == propertyName);
            curves.Add((relativePath, type, propertyName, curve));
        }
        // flips quaternion keys whose sign makes them take the long way from the previous key
        public void EnsureQuaternionContinuity()
        {
            foreach (var g in curves.Where(c => c.property.StartsWith("localRotation.")).GroupBy(c => c.path))
            {
                var parts = "xyzw".Select(a => g.FirstOrDefault(c => c.property == "localRotation." + a).curve).ToArray();
                if (parts.Any(p => p == null)) continue;
                var k = parts.Select(p => p.keys).ToArray();
                for (int i = 1; i < k[0].Length; i++)
                {
                    float dot = 0f;
                    for (int a = 0; a < 4; a++) dot += k[a][i].value * k[a][i - 1].value;
                    if (dot < 0f) for (int a = 0; a < 4; a++) k[a][i].value = -k[a][i].value;
                }
                for (int a = 0; a < 4; a++) parts[a].keys = k[a];
            }
        }
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float speed = 1f, time;
        public bool enabled;
        public WrapMode wrapMode;
        public float length { get { return clip.length; } }
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    public class Animation : Behaviour
    {
        public bool playAutomatically = true;
        public AnimationCullingType cullingType;
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] { get { return states.TryGetValue(name, out var s) ? s : null; } }
        public void AddClip(AnimationClip clip, string newName)
        {
            states[newName] = new AnimationState { clip = clip, name = newName, wrapMode = clip.wrapMode };
        }
        public bool Play(string name)
        {
            var s = this[name];
            if (s == null) return false;
            foreach (var o in states.Values) if (o != s) o.enabled = false;
            // a state that is already playing goes on; a stopped one starts from the beginning
            if (!s.enabled) { s.enabled = true; s.time = 0f; }
            return true;
        }
        // The blend is not modelled: the faded-to clip becomes the one playing.
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }
        public void Stop() { foreach (var s in states.Values) { s.enabled = false; s.time = 0f; } }

        internal void CopyStates(Animation from)
        {
            states = from.states.ToDictionary(kv => kv.Key, kv => new AnimationState
            { clip = kv.Value.clip, name = kv.Key, wrapMode = kv.Value.wrapMode, speed = kv.Value.speed });
        }

        internal override void EngineTick(float dt)
        {
            foreach (var s in states.Values)
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                bool once = s.wrapMode == WrapMode.Default || s.wrapMode == WrapMode.Once;
                if (once && s.time >= s.length) { s.enabled = false; s.time = 0f; }
            }
        }
    }
}
