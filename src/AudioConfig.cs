/*
 * Asset holding the sound list, music mute flag and base volumes that AudioManager reads.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudioConfig", menuName = "ScriptableObjects/AudioConfig", order = 1)]
public class AudioConfig : ScriptableObject
{
    public bool MuteMusic;
    public Sound[] sounds;
    public float SfxVolumeBase = 1.0f;
    public float MusicVolumeBase = 1.0f;
}
