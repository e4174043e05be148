using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// The project's data as the player loads it: the three config assets read from assets/*.json into
/// new ScriptableObjects, the layer names and collision matrix, and blank placeholder art (a sprite
/// or clip that has only its name).
/// </summary>
public class GameAssets
{
    [Serializable]
    class NameList
    {
        public string[] layers;
        public string[] sprites;
    }

    public GameConfig Game;
    public UpgradeConfig Upgrades;
    public AudioConfig Audio;
    public SpriteAtlas Atlas = new SpriteAtlas();
    readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();

    /// <summary>The folder the assets are copied to beside the program.</summary>
    public static string Folder => Path.Combine(AppContext.BaseDirectory, "assets");

    public static GameAssets Load(string folder = null)
    {
        folder ??= Folder;
        GameAssets a = new GameAssets();
        LayerMask.SetLayerNames(JsonUtility.FromJson<NameList>(File.ReadAllText(Path.Combine(folder, "Layers.json"))).layers);
        // The project's collision matrix: rocks and bombs roll through the castle's hit box, and of
        // the boulders' triggers only those on AntiBuildingBoulder meet it.
        int building = LayerMask.NameToLayer("Building");
        Physics2D.IgnoreLayerCollision(building, LayerMask.NameToLayer("Boulder"));
        Physics2D.IgnoreLayerCollision(building, LayerMask.NameToLayer("BoulderTrigger"));
        a.Game = LoadConfig<GameConfig>(folder, "GameConfig.json");
        a.Upgrades = LoadConfig<UpgradeConfig>(folder, "UpgradeConfig.json");
        a.Audio = LoadConfig<AudioConfig>(folder, "AudioConfig.json");
        foreach (Sound s in a.Audio.sounds)
        {
            s.clip = AudioClip.Create(s.name);
        }
        foreach (string n in JsonUtility.FromJson<NameList>(File.ReadAllText(Path.Combine(folder, "Sprites.json"))).sprites)
        {
            a.AddSprite(n);
        }
        foreach (UpgradeInfo info in a.Upgrades.infos)
        {
            a.AddSprite(info.SpriteId);
        }
        foreach (FieldInfo f in typeof(GameConfig).GetFields())
        {
            if (f.FieldType == typeof(string) && f.Name.StartsWith("arrow_"))
            {
                a.AddSprite((string)f.GetValue(a.Game));
            }
        }
        return a;
    }

    static T LoadConfig<T>(string folder, string file) where T : ScriptableObject
    {
        T config = ScriptableObject.CreateInstance<T>();
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(folder, file)), config);
        config.name = typeof(T).Name;
        return config;
    }

    void AddSprite(string name)
    {
        if (!string.IsNullOrEmpty(name) && Atlas.GetSprite(name) == null)
        {
            Atlas.Add(UnityEngine.Sprite.Create(name));
        }
    }

    /// <summary>A placeholder sprite of that name (from the atlas when it has one).</summary>
    public Sprite Sprite(string name)
    {
        return Atlas.GetSprite(name) ?? UnityEngine.Sprite.Create(name);
    }

    /// <summary>A placeholder animation clip of that name and length, one per name.</summary>
    public AnimationClip Clip(string name, float length = 1f, WrapMode wrap = WrapMode.Default)
    {
        if (!m_clips.TryGetValue(name, out AnimationClip clip))
        {
            clip = new AnimationClip { name = name, length = length, wrapMode = wrap };
            m_clips[name] = clip;
        }
        return clip;
    }
}
