// Stand-in for Unity's legacy UnityEngine.Animation, AnimationState and WrapMode (the game's engine);
// plain, an Animation holds named states and remembers which one plays. The placeholder art brings no
// clips, so the list of states stays empty. Nothing poses the bones.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Loop = 2, ClampForever = 8 }

    public sealed class AnimationState
    {
        public string name { get; }
        public WrapMode wrapMode { get; set; }
        public float length { get; }
        public float time { get; set; }
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();
        private string _playing;

        public AnimationState this[string name] => _states.Find(s => s.name == name);

        public IEnumerator GetEnumerator() => _states.ToArray().GetEnumerator();

        /// <summary>Plays the state from where it stands; false when there is no such state.</summary>
        public bool Play(string animation)
        {
            if (this[animation] == null) return false;
            _playing = animation;
            return true;
        }

        /// <summary>No blending here: the target state simply becomes the one playing.</summary>
        public void CrossFade(string animation, float fadeLength) => Play(animation);

        public bool IsPlaying(string name) => _playing == name && this[name] != null;
    }
}
