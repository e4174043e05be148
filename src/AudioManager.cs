/*
 * Plays all game audio by name through one AudioManager that survives scene loads. Awake adds an
 * AudioSource per configured Sound and builds a name lookup. Static helpers pick random variants
 * and pitch ranges, then call PlaySound. The final volume is the sound's own volume times
 * MasterVolume times the channel volume, which is SfxVolume or MusicVolume times its base from the
 * config. Music is tracked as a single current track, silenced through Config.MuteMusic, while
 * Mute zeroes every sound as it is played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Sound names for the menu, battle and end-game music tracks. They must match Sound names in
    /// the config.
    /// </summary>
    static public readonly string MusicMenu = "MusicMenu";
    static public readonly string Music = "Music";
    static public readonly string MusicEndgame = "MusicEndgame";

    static public readonly string UI_GenericClick = "Click";

    public AudioConfig Config;

    [Range(0f, 1f)]
    public float MusicVolume = 1f;
    [Range(0f, 1f)]
    public float SfxVolume = 1f;
    [Range(0f, 1f)]
    public float MasterVolume = 1f;
    public bool Mute;

    /// <summary>
    /// Holds the first Sound for each name. Every Sound owns one AudioSource, so replaying a name
    /// restarts that source.
    /// </summary>
    private Dictionary<string, Sound> m_soundLookup = new Dictionary<string, Sound>();
    /// <summary>
    /// The track playing now and its name. Both are cleared together by StopCurrentMusic, and the
    /// name lets PlayMusicTrack ignore a repeat request.
    /// </summary>
    private Sound m_currentMusic;
    private string m_currentMusicTrack;

    /// <summary>
    /// Every static helper dereferences this, so calling them before an AudioManager has run Awake
    /// throws.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    void Awake()
    {
        // The first instance becomes the singleton. Later ones destroy their own GameObject and
        // return before DontDestroyOnLoad and the sound setup.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        // A Sound whose name is a duplicate still gets an AudioSource, but the lookup keeps the
        // first one, so the duplicate can never be played by name.
        foreach (Sound s in Config.sounds)
        {
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;

            if (!m_soundLookup.ContainsKey(s.name))
            {
                m_soundLookup.Add(s.name, s);
            }
            else
            {
                Debug.LogError("Duplicate sound found in AudioManager Sounds array: " + s.name);
            }
        }
    }

    public void MuteAll()
    {
        // Repeat calls do nothing, so the music is only muted on the change.
        if (Mute)
        {
            return;
        }

        Mute = true;

        // MuteMusic only silences the current track. Sound effects are silenced later in PlaySound
        // through the Mute flag.
        MuteMusic();
    }

    public void UnmuteAll()
    {
        // Does nothing if already unmuted. Otherwise it clears Mute and restores the current
        // track's volume from the stored settings.
        if (!Mute)
        {
            return;
        }

        Mute = false;

        UnMuteMusic();
    }

    /// <summary>
    /// Only stores the values and the music mute flag; music that is already playing keeps its
    /// volume until it is set again.
    /// </summary>
    public void InitFromSettings(float musicVolume, float sfxVolume, bool mute)
    {
        MusicVolume = musicVolume;
        SfxVolume = sfxVolume;
        Mute = mute;
        // The mute setting covers music as well, so IsMusicOn and later PlayMusicTrack calls
        // respect it.
        Config.MuteMusic = mute;
    }

    public static void MuteMusic()
    {
        Instance.MuteMusicInternal();
    }

    public static void UnMuteMusic()
    {
        Instance.UnMuteMusicInternal();
    }

    public static bool IsMusicOn()
    {
        // Reads the music flag, not Mute, so it reflects MuteMusic and UnMuteMusic calls.
        return !Instance.Config.MuteMusic;
    }

    private void MuteMusicInternal()
    {
        Config.MuteMusic = true;
        if(m_currentMusic != null)
        {
            // Sets the volume to zero rather than stopping playback, so unmuting resumes the track
            // where it is.
            m_currentMusic.source.volume = 0f;
        }
    }

    private void UnMuteMusicInternal()
    {
        Config.MuteMusic = false;
        if(m_currentMusic != null)
        {
            // For a sound volume of 0.8, master 1, music 0.5 and base 1, the restored volume is
            // 0.4.
            m_currentMusic.source.volume = m_currentMusic.volume * MasterVolume * MusicVolume * Config.MusicVolumeBase;
        }
    }

    public static void PlayMainMenuMusic()
    {
        Instance.PlayMainMenuMusicInternal();
    }

    public static void PlayBattleMusic()
    {
        Instance.PlayBattleMusicInternal();
    }

    public static void PlayEndGameMusic()
    {
        Instance.PlayEndGameMusicInternal();
    }

    public void PlayMainMenuMusicInternal()
    {
        PlayMusicTrack(MusicMenu);
    }

    public void PlayBattleMusicInternal()
    {
        PlayMusicTrack(Music);
    }

    public void PlayEndGameMusicInternal()
    {
        PlayMusicTrack(MusicEndgame);
    }

    private void StopCurrentMusic()
    {
        if (m_currentMusic != null)
        {
            m_currentMusic.source.Stop();
            m_currentMusic = null;
            m_currentMusicTrack = null;
        }
    }

    public void PlayMusicTrack(string track)
    {
        // Asking for the track that is already playing does nothing, so menus can call this every
        // time without restarting the music.
        if(m_currentMusicTrack == track)
        {
            return;
        }

        StopCurrentMusic();

        // PlaySound has already set a volume. It is overwritten below so that the music mute flag,
        // not Mute, decides silence.
        m_currentMusic = PlayMusic(track);
        if (m_currentMusic == null)
        {
            // An unknown track leaves no music playing and the name cleared, so a later call for
            // any track tries again.
            return;
        }
        m_currentMusicTrack = track;

        m_currentMusic.source.volume = Config.MuteMusic ? 0f : m_currentMusic.volume * MasterVolume * MusicVolume * Config.MusicVolumeBase;
    }

    public void SetMusicVolume(float volume)
    {
        // Takes effect at once on the playing track. A muted track stays at zero.
        MusicVolume = volume;
        if(m_currentMusic == null)
        {
            return;
        }

        m_currentMusic.source.volume = Config.MuteMusic ? 0f : m_currentMusic.volume * MasterVolume * MusicVolume * Config.MusicVolumeBase;
    }

    public void SetSfxVolume(float volume)
    {
        // Only stored, so it affects sounds played from now on.
        SfxVolume = volume;
    }

    private Sound PlaySound(string name, float volume = 1f, bool randomPitch = false, float randomPitchMin = 0.5f, float randomPitchMax = 1f)
    {
        if (Mute)
        {
            // A muted sound still plays, at zero volume.
            volume = 0f;
        }

        Sound s = null;
        // Unknown names log a warning and return null. Callers such as PlayMusicTrack treat null
        // as nothing playing.
        if (!m_soundLookup.TryGetValue(name, out s))
        {
            Debug.LogWarning("Sound with name " + name + " not found.");
            return null;
        }

        // The volume argument already includes the channel settings. For a sound volume of 1,
        // master 0.8, SfxVolume 0.5 and base 1, the source plays at 0.4.
        s.source.volume = s.volume * MasterVolume * volume;
        // A random pitch falls between the given minimum and maximum; otherwise the Sound's own
        // pitch is used.
        s.source.pitch = randomPitch ? UnityEngine.Random.Range(randomPitchMin, randomPitchMax) : s.pitch;
        s.source.loop = s.loop;
        s.source.Play();
        return s;
    }

    public static void PlaySoundRandomPitch(string name, float randomPitchMin = 0.5f, float randomPitchMax = 1f)
    {
        // Sound effect volume with a pitch drawn from the given range.
        Instance.PlaySound(name,
                           Instance.SfxVolume * Instance.Config.SfxVolumeBase,
                           true,
                           randomPitchMin,
                           randomPitchMax);
    }

    static public Sound PlayMusic(string name)
    {
        // Plays at the music channel volume with the Sound's own pitch. PlayMusicTrack then sets
        // the final volume.
        return Instance.PlaySound(name,
                           Instance.MusicVolume * Instance.Config.MusicVolumeBase,
                           false);
    }

    static public Sound Play(string name)
    {
        return Instance.PlaySound(name,
                           Instance.SfxVolume * Instance.Config.SfxVolumeBase);
    }

    public static void PlayDeath()
    {
        PlayKill();
    }

    public static void PlayDeathBeast()
    {
        // The integer Random.Range excludes its upper bound, giving 0 to 7, so each of the eight
        // BeastDeath clips is equally likely at pitch 0.9 to 1.0.
        int variation = UnityEngine.Random.Range(0, 8);
        switch (variation)
        {
            case 0: PlaySoundRandomPitch("BeastDeath1", 0.9f, 1f); break;
            case 1: PlaySoundRandomPitch("BeastDeath2", 0.9f, 1f); break;
            case 2: PlaySoundRandomPitch("BeastDeath3", 0.9f, 1f); break;
            case 3: PlaySoundRandomPitch("BeastDeath4", 0.9f, 1f); break;
            case 4: PlaySoundRandomPitch("BeastDeath5", 0.9f, 1f); break;
            case 5: PlaySoundRandomPitch("BeastDeath6", 0.9f, 1f); break;
            case 6: PlaySoundRandomPitch("BeastDeath7", 0.9f, 1f); break;
            case 7: PlaySoundRandomPitch("BeastDeath8", 0.9f, 1f); break;
        }
    }
    public static void PlayDeathBeastSmall()
    {
        // The same eight clips as PlayDeathBeast, pitched up to 1.1 to 1.2.
        int variation = UnityEngine.Random.Range(0, 8);
        switch(variation)
        {
            case 0: PlaySoundRandomPitch("BeastDeath1", 1.1f, 1.2f); break;
            case 1: PlaySoundRandomPitch("BeastDeath2", 1.1f, 1.2f); break;
            case 2: PlaySoundRandomPitch("BeastDeath3", 1.1f, 1.2f); break;
            case 3: PlaySoundRandomPitch("BeastDeath4", 1.1f, 1.2f); break;
            case 4: PlaySoundRandomPitch("BeastDeath5", 1.1f, 1.2f); break;
            case 5: PlaySoundRandomPitch("BeastDeath6", 1.1f, 1.2f); break;
            case 6: PlaySoundRandomPitch("BeastDeath7", 1.1f, 1.2f); break;
            case 7: PlaySoundRandomPitch("BeastDeath8", 1.1f, 1.2f); break;
        }
    }
    public static void PlaySplat()
    {
        // Random.Range(0, 3) yields 0, 1 or 2, one per splat variant. The hit metal, hit ice and
        // shoot helpers below pick the same way.
        int variation = UnityEngine.Random.Range(0, 3);
        switch(variation)
        {
            case 0:
                Play("splat1");
                break;
            case 1:
                Play("splat2");
                break;
            case 2:
                Play("splat3");
                break;
        }
    }

    public static void PlayHitMetal()
    {
        int variation = UnityEngine.Random.Range(0, 3);
        switch (variation)
        {
            case 0:
                Play("hitMetal1");
                break;
            case 1:
                Play("hitMetal2");
                break;
            case 2:
                Play("hitMetal3");
                break;
        }
    }

    public static void PlayHitFlesh()
    {
        PlaySoundRandomPitch("HitFlesh", 0.9f, 1.10f);
    }

    public static void CritHit()
    {
        PlaySoundRandomPitch("CritHit", 0.9f, 1.10f);
    }

    public static void DamageWood()
    {
        // Picks one of two variants at pitch 0.9 to 1.1. BreakWood and BreakMetal work the same
        // way.
        int variation = UnityEngine.Random.Range(0, 2);
        switch (variation)
        {
            case 0:
                PlaySoundRandomPitch("DamageWood1", 0.9f, 1.10f);
                break;
            case 1:
                PlaySoundRandomPitch("DamageWood2", 0.9f, 1.10f);
                break;
        }
    }

    public static void HitWoodNoDamage()
    {
        PlaySoundRandomPitch("HitWood", 0.9f, 1.10f);
    }   

    public static void DamageMetal()
    {
        PlaySoundRandomPitch("DamageMetal", 0.9f, 1.10f);
    }

    public static void BreakWood()
    {
        int variation = UnityEngine.Random.Range(0, 2);
        switch (variation)
        {
            case 0:
                PlaySoundRandomPitch("BreakWood1", 0.9f, 1.10f);
                break;
            case 1:
                PlaySoundRandomPitch("BreakWood2", 0.9f, 1.10f);
                break;
        }
    }
    public static void BreakMetal()
    {
        int variation = UnityEngine.Random.Range(0, 2);
        switch (variation)
        {
            case 0:
                PlaySoundRandomPitch("BreakMetal1", 0.9f, 1.10f);
                break;
            case 1:
                PlaySoundRandomPitch("BreakMetal2", 0.9f, 1.10f);
                break;
        }
    }

    public static void PlaySnick()
    {
        // PlaySnick and PlayThud use the same ArrowThud clip, higher-pitched here and
        // lower-pitched in PlayThud.
        PlaySoundRandomPitch("ArrowThud", 1f, 1.1f);
    }

    public static void PlayThud()
    {
        PlaySoundRandomPitch("ArrowThud", 0.65f, 0.75f);
    }
    public static void PlayHitIce()
    {
        int variation = UnityEngine.Random.Range(0, 3);
        switch(variation)
        {
            case 0:
                Play("iceHit1");
                break;
            case 1:
                Play("iceHit2");
                break;
            case 2:
                Play("iceHit3");
                break;
        }
    }

    public static void PlayIceGhost()
    {
        // Layers a skull death sound with an ice shatter.
        PlaySkullDeath();
        PlayShatterIce();
    }

    public static void PlaySkullDeath()
    {
        int variation = UnityEngine.Random.Range(0, 3);
        // SkullDeath3 is the default and covers a draw of 2.
        string soundKey = "SkullDeath3";
        switch (variation)
        {
            case 0:
                soundKey = "SkullDeath1";
                break;
            case 1:
                soundKey = "SkullDeath2";
                break;
        }
        PlaySoundRandomPitch(soundKey, 0.75f, 1.25f);
    }

    public static void PlaySpiderDeathBig()
    {        
        PlaySoundRandomPitch("SpiderDeathBig", 0.75f, 0.85f);
    }

    public static void PlaySpiderDeathSmall()
    {
        PlaySoundRandomPitch("SpiderDeathSmall", 1f, 1.25f);
    }

    public static void PlayVampireBatDeathSmall()
    {
        // The vampire bat sounds reuse the spider clips with their own pitch ranges.
        PlaySoundRandomPitch("SpiderDeathSmall", 1.2f, 1.4f);
    }

    public static void PlayVampireBatDeathBig()
    {
        PlaySoundRandomPitch("SpiderDeathBig", 0.75f, 0.9f);
    }

    public static void PlayShatterIce()
    {
        // Each of the two shatter clips is picked about half the time.
        if(UnityEngine.Random.value > 0.5f)
        {
            Play("iceShatter4");
        }
        else
        {
            Play("iceShatter5");
        }
    }

    public static void PlayKill()
    {
        const int count = 41;
        // Draws 1 to 41, for example hurt17, at pitch 0.5 to 1.0. Every hurt1 to hurt41 name must
        // exist in the config or a warning is logged.
        int variation = UnityEngine.Random.Range(1, count + 1);
        PlaySoundRandomPitch($"hurt{variation}", 0.5f, 1f);
    }

    public static void PlayShoot()
    {
        int variation = UnityEngine.Random.Range(0, 3);
        switch (variation)
        {
            case 0:
                Play("shoot1");
                break;
            case 1:
                Play("shoot2");
                break;
            case 2:
                Play("shoot3");
                break;
        }
    }

    public static void PlayExplosion()
    {
        // Draws 0 to 3. Both 2 and 3 play explosion3, so it comes up half the time and the other
        // two a quarter each.
        int variation = UnityEngine.Random.Range(0, 4);
        switch(variation)
        {
            case 0:
                Play("explosion1");
                break;
            case 1:
                Play("explosion2");
                break;
            case 2:
                Play("explosion3");
                break;
            case 3:
                Play("explosion3");
                break;
        }
    }

    public static void PlayThunder()
    {
        // A draw of 0 plays Thunder1; the default branch covers 1.
        int variation = UnityEngine.Random.Range(0, 2);
        switch(variation)
        {
            case 0:
                Play("Thunder1");
                break;
            default:
                Play("Thunder2");
                break;
        }
    }

    public static void Click()
    {
        Play(UI_GenericClick);
    }

    /// <summary>
    /// Maps an Enemy.DeathSound to its helper. Humanoid goes through PlayDeath to PlayKill, and
    /// None falls back to the hit flesh sound.
    /// </summary>
    public static void PlayHitSound(Enemy.DeathSound sound)
    {
        if(sound == Enemy.DeathSound.HitFlesh)
        {
            PlayHitFlesh();
        }
        else if (sound == Enemy.DeathSound.CritHit)
        { 
            CritHit();
        }
        else if (sound == Enemy.DeathSound.Humanoid)
        {
            PlayDeath();
        }
        else if (sound == Enemy.DeathSound.IceShatter)
        {
            PlayShatterIce();
        }
        else if (sound == Enemy.DeathSound.Splat)
        {
            PlaySplat();
        }
        else if (sound == Enemy.DeathSound.Metal)
        {
            PlayHitMetal();
        }
        else if (sound == Enemy.DeathSound.BreakMetal)
        {
            BreakMetal();
        }
        else if (sound == Enemy.DeathSound.DamageMetal)
        {
            DamageMetal();
        }
        else if (sound == Enemy.DeathSound.BreakWood)
        {
            BreakWood();
        }
        else if (sound == Enemy.DeathSound.DamageWood)
        {
            DamageWood();
        }
        else if (sound == Enemy.DeathSound.IceGhost)
        {
            PlayIceGhost();
        }
        else if (sound == Enemy.DeathSound.SpiderSmall)
        {
            PlaySpiderDeathSmall();
        }
        else if (sound == Enemy.DeathSound.SpiderBig)
        {
            PlaySpiderDeathBig();
        }
        else if (sound == Enemy.DeathSound.FloatingSkull)
        {
            PlaySkullDeath();
        }
        else if(sound == Enemy.DeathSound.Beast)
        {
            PlayDeathBeast();
        }
        else if(sound == Enemy.DeathSound.BeastSmall)
        {
            PlayDeathBeastSmall();
        }
        else if(sound == Enemy.DeathSound.WoodNoDamage)
        {
            HitWoodNoDamage();
        }
        else if(sound == Enemy.DeathSound.VampireBat)
        {
            PlayVampireBatDeathSmall();
        }else if(sound == Enemy.DeathSound.VampireBatBig)
        {
            PlayVampireBatDeathBig();
        }
        else if (sound == Enemy.DeathSound.None)
        {
            PlayHitFlesh();
        }
        else
        {
            // Any value not listed above logs a warning and still plays the hit flesh sound, so a
            // hit is never silent.
            Debug.LogWarning("Hit Sound Audio Not Hooked Up: " + sound);
            PlayHitFlesh();
        }
    }    
}
