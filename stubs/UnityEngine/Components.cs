// Stand-in for UnityEngine's input, camera, animator, line renderer and joint components.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        W,
        A,
        S,
        D,
        Space,
        F,
        G,
        LeftShift,
        Mouse0,
        Mouse1
    }

    public enum HumanBodyBones
    {
        Hips
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held && _held.Add(key))
            {
                _down.Add(key);
            }
            if (!held && _held.Remove(key))
            {
                _up.Add(key);
            }
        }

        public static void Press(KeyCode key)
        {
            SetKey(key, true);
            _pressed.Add(key);
        }

        internal static void Reset()
        {
            _held.Clear();
            _pressed.Clear();
            EndFrame();
        }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            foreach (KeyCode key in _pressed)
            {
                SetKey(key, false);
            }
            _pressed.Clear();
        }

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetMouseButtonDown(int button) => _down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => _up.Contains(KeyCode.Mouse0 + button);

        /// <summary>
        /// Any axis name but "Horizontal" reads W and S here and arrow keys are ignored, where
        /// Unity throws for an axis not set up in its Input Manager.
        /// </summary>
        public static float GetAxisRaw(string axis)
        {
            KeyCode positive = axis == "Horizontal" ? KeyCode.D : KeyCode.W;
            KeyCode negative = axis == "Horizontal" ? KeyCode.A : KeyCode.S;
            return (GetKey(positive) ? 1f : 0f) - (GetKey(negative) ? 1f : 0f);
        }
    }

    public class Camera : Behaviour
    {
        public Ray ScreenPointToRay(Vector3 position) =>
            new Ray(transform.position + transform.right * position.x + transform.up * position.y, transform.forward);
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class AnimationClip
    {
        public string name;
        public float length;
        public string loopWhile;
        public AnimationEvent[] events = new AnimationEvent[0];
    }

    public class RuntimeAnimatorController
    {
        public AnimationClip[] animationClips;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<AnimationClip, float> _playing = new Dictionary<AnimationClip, float>();

        public string currentClip => _playing.Keys.Select(c => c.name).LastOrDefault();

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        /// <summary>
        /// Integer parameters and layer weights are dropped in this stub; Unity's Animator stores
        /// them and they can drive its transitions.
        /// </summary>
        public void SetInteger(string name, int value)
        {
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
        }

        /// <summary>
        /// A state name with no matching clip throws here from First, where Unity only logs a
        /// warning.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            AnimationClip clip = runtimeAnimatorController.animationClips.First(c => c.name == stateName);
            _playing.Remove(clip);
            _playing[clip] = normalizedTime * clip.length;
        }

        /// <summary>
        /// Finds a descendant named after the bone, where Unity uses the humanoid avatar's mapping
        /// and ignores object names.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            transform.SelfAndDescendants().FirstOrDefault(t => t.name == humanBoneId.ToString());

        internal void Advance()
        {
            if (!enabled)
            {
                _playing.Clear();
                return;
            }
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips.Where(c => c.loopWhile != null))
            {
                bool on = _bools.TryGetValue(clip.loopWhile, out bool value) && value;
                if (on && !_playing.ContainsKey(clip))
                {
                    _playing[clip] = 0f;
                }
                else if (!on)
                {
                    _playing.Remove(clip);
                }
            }
            foreach (var pair in _playing.ToList())
            {
                AnimationClip clip = pair.Key;
                float from = pair.Value, to = from + Time.deltaTime;
                foreach (AnimationEvent e in clip.events.Where(e => e.time >= from && e.time < to))
                {
                    Engine.SendMessage(gameObject, e.functionName);
                }
                if (to < clip.length)
                {
                    _playing[clip] = to;
                }
                else if (clip.loopWhile != null)
                {
                    _playing[clip] = to - clip.length;
                }
                else
                {
                    _playing.Remove(clip);
                }
            }
        }
    }

    public class LineRenderer : Behaviour
    {
        public int positionCount = 2;
        private Vector3[] _positions = new Vector3[2];

        public Vector3[] positions => _positions.Take(positionCount).ToArray();

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            _positions = (Vector3[])positions.Clone();
        }
    }

    public class SpringJoint : Component
    {
    }
}
