// Stand-in for Unity: rendering, animation and particle value holders, the camera and text assets; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Rect rect { get; }
    }

    public sealed class Font : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Vector2 mainTextureOffset { get; set; }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }

        public string text => bytes == null ? "" : new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = { new Material() };

        public Material material
        {
            // Unity hands back an instantiated copy of the shared material on first access; this
            // stub returns the stored object itself.
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] materials
        {
            // Only the array is copied here; Unity also instantiates copies of the materials.
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; }

        public Vector2 size { get; set; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }
    }

    // A particle effect counts as finished at once.
    public sealed class ParticleSystem : Component
    {
        public bool isEmitting => false;

        public bool isStopped => true;

        public void Play()
        {
        }
    }

    public sealed class AnimationState
    {
        public string name { get; set; }

        public bool enabled { get; set; }

        public float speed { get; set; }

        public float time { get; set; }
    }

    // An animation clip counts as finished at once; the states named so far can be enumerated.
    public sealed class Animation : Behaviour, IEnumerable
    {
        private List<string> clips = new List<string>();
        [NonSerialized] private Dictionary<string, AnimationState> states;

        private AnimationState State(string name)
        {
            if (states == null)
            {
                states = new Dictionary<string, AnimationState>();
                foreach (var clip in clips) states[clip] = new AnimationState { name = clip };
            }
            if (!states.TryGetValue(name, out var state))
            {
                states[name] = state = new AnimationState { name = name };
                clips.Add(name);
            }
            return state;
        }

        public bool Play(string animation)
        {
            State(animation);
            return true;
        }

        public AnimationState PlayQueued(string animation)
        {
            return State(animation);
        }

        public bool IsPlaying(string name)
        {
            return false;
        }

        public void Stop()
        {
        }

        public void Stop(string name)
        {
        }

        public void Sample()
        {
        }

        public IEnumerator GetEnumerator()
        {
            var list = new List<AnimationState>();
            foreach (var clip in clips.ToArray()) list.Add(State(clip));
            return list.GetEnumerator();
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Fixed at 1 here; in Unity the value can be set and is changed by a canvas scaler.
        /// </summary>
        public float scaleFactor => 1f;

        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }
    }

    // Screen and world coordinates are the same.
    public sealed class Camera : Behaviour
    {
        private float m_OrthographicSize = 5f;

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        // The first live camera, or a "Main Camera" made on first use when the scene has none.
        public static Camera main
        {
            get
            {
                // Unity returns the first enabled camera tagged MainCamera, and null when there is
                // none; this stub checks no tag and never returns null.
                foreach (var root in Scene.roots.ToArray())
                {
                    var cam = root.GetComponentInChildren<Camera>();
                    if (cam != null) return cam;
                }
                return new GameObject("Main Camera").AddComponent<Camera>();
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }
}

namespace UnityEngine.Rendering
{
    // The namespace is only named by a using directive of the game.
    public enum ShadowCastingMode
    {
    }
}
