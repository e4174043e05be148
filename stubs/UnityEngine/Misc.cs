// Stand-in for the engine's smaller namespaces (VFX, Rendering, U2D, SceneManagement, Playables, Audio):
// parts that only hold state.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    /// <summary>A visual effect's exposed values and whether it plays (nothing is drawn).</summary>
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        public bool playing { get; private set; }
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void SetFloat(string n, float v) => m_values[n] = v;
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        [SerializeField] internal int m_sortingOrder;
        [SerializeField] internal string m_sortingLayerName = "Default";
        public int sortingOrder { get { return m_sortingOrder; } set { m_sortingOrder = value; } }
        public string sortingLayerName { get { return m_sortingLayerName; } set { m_sortingLayerName = value; } }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>Sprites by name; the start fills it with placeholders.</summary>
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();
        public void Add(Sprite s) => m_sprites[s.name] = s;
        public Sprite GetSprite(string n) => m_sprites.TryGetValue(n, out Sprite s) ? s : null;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The game imports this namespace but calls nothing in it.</summary>
    public static class SceneManager { }
}

namespace UnityEngine.Playables
{
    /// <summary>The game imports this namespace but calls nothing in it.</summary>
    public class PlayableDirector : Behaviour { }
}

namespace UnityEngine.Audio
{
    /// <summary>The game imports this namespace but calls nothing in it.</summary>
    public class AudioMixer : Object { }
}
