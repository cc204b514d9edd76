// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe (the game's engine); plain, keeps its keys.
// The plug-in builds curves only for AudioSource.SetCustomCurve.

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public sealed class AnimationCurve
    {
        private readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) => _keys = (Keyframe[])keys.Clone();
    }
}
