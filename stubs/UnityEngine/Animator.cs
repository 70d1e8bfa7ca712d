// Stand-in for Unity's Animator: it only remembers the state it was told to play and its speed; clips are names and
// lengths. No state machine, parameters, blending or curves.
using System;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        // Hash of the state last passed to CrossFade (0 before any).
        internal int state;

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            state = stateHashName;
        }

        // FNV-1a of the UTF-16 code units: the same name always gives the same hash.
        public static int StringToHash(string name)
        {
            uint h = 2166136261u;
            foreach (char c in name)
                h = (h ^ c) * 16777619u;
            return (int)h;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = Array.Empty<AnimationClip>();
    }

    public class AnimationClip : Object
    {
        public float length;
    }
}
