// Stand-in for the engine's display and sound parts: they only hold state (no renderer, no audio output).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Art placeholder: a sprite that has only its name.</summary>
    public class Sprite : Object
    {
        /// <summary>
        /// Takes only a name, unlike Unity's Sprite.Create, which builds the sprite from a texture,
        /// a rect and a pivot.
        /// </summary>
        public static Sprite Create(string name) => new Sprite { name = name };
    }

    /// <summary>Per-renderer shader values by name.</summary>
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        internal void CopyTo(MaterialPropertyBlock o) { o.m_values.Clear(); foreach (var kv in m_values) o.m_values[kv.Key] = kv.Value; }
        public void SetFloat(string name, float v) => m_values[name] = v;
        public void SetColor(string name, Color c) => m_values[name] = c;
        public void SetVector(string name, Vector4 v) => m_values[name] = v;
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_rendererEnabled = true;
        [SerializeField] internal int m_sortingOrder;
        [SerializeField] internal string m_sortingLayerName = "Default";
        readonly MaterialPropertyBlock m_block = new MaterialPropertyBlock();
        public bool enabled { get { return m_rendererEnabled; } set { m_rendererEnabled = value; } }
        public int sortingOrder { get { return m_sortingOrder; } set { m_sortingOrder = value; } }
        public string sortingLayerName { get { return m_sortingLayerName; } set { m_sortingLayerName = value; } }
        public void GetPropertyBlock(MaterialPropertyBlock block) => m_block.CopyTo(block);
        public void SetPropertyBlock(MaterialPropertyBlock block) => block.CopyTo(m_block);
    }


    public class SpriteRenderer : Renderer
    {
        [SerializeField] internal Sprite m_sprite;
        [SerializeField] internal Color m_color = Color.white;
        public Sprite sprite { get { return m_sprite; } set { m_sprite = value; } }
        public Color color { get { return m_color; } set { m_color = value; } }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class SpriteMask : Renderer
    {
        [SerializeField] internal Sprite m_sprite;
        public Sprite sprite { get { return m_sprite; } set { m_sprite = value; } }
    }

    public class Camera : Behaviour
    {
        [SerializeField] internal float m_orthographicSize = 5f;
        public static Camera main
        {
            get
            {
                foreach (Object o in Runtime.FindAll(typeof(Camera))) if (((Camera)o).CompareTag("MainCamera")) return (Camera)o;
                return null;
            }
        }
        public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
        public bool orthographic { get; set; } = true;
    }

    public class AnimationClip : Object
    {
        /// <summary>
        /// Settable and 1 by default, unlike Unity, where a clip's length is read-only and comes
        /// from its curves.
        /// </summary>
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;
    }

    /// <summary>A clip's play state; its time runs on with game time at its speed while it plays.</summary>
    public class AnimationState
    {
        float m_time;
        float m_setAt;
        float m_speed = 1f;
        bool m_enabled;
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip != null ? clip.length : 0f;
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time
        {
            get { return m_enabled ? m_time + (Time.time - m_setAt) * m_speed : m_time; }
            set { m_time = value; m_setAt = Time.time; }
        }
        public float speed { get { return m_speed; } set { time = time; m_speed = value; } }
        public bool enabled { get { return m_enabled; } set { float t = time; m_enabled = value; time = t; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
    }

    /// <summary>The legacy animation player: which clip plays and its state (nothing is drawn).</summary>
    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] internal AnimationClip m_clip;
        [SerializeField] internal AnimationClip[] m_clips = new AnimationClip[0];
        [SerializeField] internal bool m_playAutomatically = true;
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        string m_playing;

        public AnimationClip clip { get { return m_clip; } set { m_clip = value; } }
        public bool playAutomatically { get { return m_playAutomatically; } set { m_playAutomatically = value; } }
        public WrapMode wrapMode { get; set; }

        Dictionary<string, AnimationState> States()
        {
            if (m_states.Count == 0)
            {
                List<AnimationClip> clips = new List<AnimationClip>(m_clips);
                if (m_clip != null && !clips.Contains(m_clip)) clips.Add(m_clip);
                foreach (AnimationClip c in clips) if (c != null) m_states[c.name] = new AnimationState { name = c.name, clip = c };
            }
            return m_states;
        }

        public AnimationState this[string n] => States().TryGetValue(n, out AnimationState s) ? s : null;
        /// <summary>The name of the clip that plays now, if it has not run out.</summary>
        public string playing => isPlaying ? m_playing : null;
        public bool isPlaying
        {
            get
            {
                AnimationState s = m_playing == null ? null : this[m_playing];
                if (s == null || !s.enabled) return false;
                WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip.wrapMode != WrapMode.Default ? s.clip.wrapMode : wrapMode;
                if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
                float t = s.time;
                return t >= 0 && t < s.length;
            }
        }
        public bool IsPlaying(string n) => m_playing == n && isPlaying;
        public bool Play() => m_clip != null && Play(m_clip.name);
        /// <summary>Plays from the state's time; a clip already playing goes on without rewinding.</summary>
        public bool Play(string n)
        {
            AnimationState s = this[n];
            if (s == null) { Debug.LogWarning("The AnimationClip '" + n + "' used by the Animation component '" + name + "' must be marked as Legacy."); return false; }
            foreach (AnimationState o in m_states.Values) if (o != s) o.enabled = false;
            if (!IsPlaying(n) && s.time > s.length) s.time = 0;
            s.enabled = true;
            m_playing = n;
            return true;
        }
        public void Stop() { m_playing = null; foreach (AnimationState o in States().Values) { o.enabled = false; o.time = 0; } }
        public void Stop(string n) { if (m_playing == n) Stop(); }
        public IEnumerator GetEnumerator() => States().Values.GetEnumerator();
    }


    /// <summary>The animator's parameters and the state last played (no state machine runs).</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public string currentState { get; private set; }
        public void SetTrigger(string n) => m_params[n] = true;
        public void SetFloat(string n, float v) => m_params[n] = v;
        public void SetInteger(string n, int v) => m_params[n] = v;
        /// <summary>
        /// Only records the state name, and layer and normalizedTime are ignored, unlike Unity,
        /// where the state starts playing.
        /// </summary>
        public void Play(string state, int layer = -1, float normalizedTime = 0f) => currentState = state;
    }

    /// <summary>Art placeholder: a clip that has only its name.</summary>
    public class AudioClip : Object
    {
        /// <summary>
        /// Settable and 1 by default; in Unity a clip's length is read-only.
        /// </summary>
        public float length { get; set; } = 1f;
        public static AudioClip Create(string name) => new AudioClip { name = name };
    }

    /// <summary>What it would play, and at which settings (no sound is made).</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] internal AudioClip m_clip;
        [SerializeField] internal float m_volume = 1f;
        [SerializeField] internal float m_pitch = 1f;
        [SerializeField] internal bool m_loop;
        [SerializeField] internal bool m_mute;
        float m_startedAt = -1f;
        public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
        public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_pitch; } set { m_pitch = value; } }
        public bool loop { get { return m_loop; } set { m_loop = value; } }
        public bool mute { get { return m_mute; } set { m_mute = value; } }
        /// <summary>
        /// A plain property that does not advance while playing, unlike Unity's playback position.
        /// </summary>
        public float time { get; set; }
        public bool isPlaying => m_startedAt >= 0 && m_clip != null && (m_loop || Time.unscaledTime - m_startedAt < m_clip.length / Math.Max(0.01f, Math.Abs(m_pitch)));
        public void Play() => m_startedAt = Time.unscaledTime;
        public void Stop() => m_startedAt = -1f;
        /// <summary>
        /// Pause clears the start time just as Stop does, so a later Play starts over; Unity's
        /// Pause keeps the position for UnPause.
        /// </summary>
        public void Pause() => m_startedAt = -1f;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
