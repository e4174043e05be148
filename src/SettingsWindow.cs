/*
 * Opens the settings panel and loads the player data into its toggles and sliders. While the panel
 * is open, volume slider changes go straight to the audio manager. On Close, every control is
 * written back to player data and saved. OnClickClose itself only asks the window manager to close
 * settings.
 */
using UnityEngine;

public class SettingsWindow : MonoBehaviour
{
    public SettingsToggle ToggleShowBlood;
    public SettingsToggle ToggleInvertAim;
    public SettingsToggle ToggleShowNextArrowOnTower;

    public SettingsSlider MusicVolume;
    public SettingsSlider SfxVolume;

    public void OnClickClose()
    {
        WindowManager.Instance.CloseSettings();
    }

    public void Open()
    {
        gameObject.SetActive(true);
        ToggleShowBlood.toggleButton.SetState(GameManager.Instance.PlayerData.ShowBlood);
        ToggleInvertAim.toggleButton.SetState(GameManager.Instance.PlayerData.InvertAim);
        ToggleShowNextArrowOnTower.toggleButton.SetState(GameManager.Instance.PlayerData.ShowNextArrowOnTower);

        // Setting a slider value raises onValueChanged if the value changes, so a listener still
        // attached from an earlier Open reapplies the stored volume here.
        MusicVolume.slider.value = GameManager.Instance.PlayerData.MusicVolume;
        SfxVolume.slider.value = GameManager.Instance.PlayerData.SfxVolume;

        // Removed first, so each slider change calls its setter once however often the window opens.
        MusicVolume.slider.onValueChanged.RemoveListener(OnMusicVolumeChanged);
        SfxVolume.slider.onValueChanged.RemoveListener(OnSfxVolumeChanged);
        MusicVolume.slider.onValueChanged.AddListener(OnMusicVolumeChanged);
        SfxVolume.slider.onValueChanged.AddListener(OnSfxVolumeChanged);
    }

    private void OnMusicVolumeChanged(float val)
    {
        AudioManager.Instance.SetMusicVolume(MusicVolume.slider.value);
    }
    private void OnSfxVolumeChanged(float val) { 
        AudioManager.Instance.SetSfxVolume(SfxVolume.slider.value);
    }

    public void Close()
    {
        gameObject.SetActive(false);

        var playerData = GameManager.Instance.PlayerData;

        playerData.MusicVolume = MusicVolume.slider.value;
        playerData.SfxVolume = SfxVolume.slider.value;
        playerData.ShowBlood = ToggleShowBlood.toggleButton.IsOn;
        playerData.InvertAim = ToggleInvertAim.toggleButton.IsOn;
        playerData.ShowNextArrowOnTower = ToggleShowNextArrowOnTower.toggleButton.IsOn;

        // One save runs after all five fields are written, so the stored settings always match the
        // controls.
        GameManager.Instance.SavePlayer();
    }
}
