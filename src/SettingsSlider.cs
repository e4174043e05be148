/*
 * Swaps the icon between two sprites depending on whether the slider value is exactly zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsSlider : MonoBehaviour
{
    public Slider slider;
    public Image icon;
    public Sprite iconWhenZero;
    public Sprite iconWhenNonZero;

    private void Awake()
    {
        // Also runs once here so the icon matches the starting value.
        slider.onValueChanged.AddListener((a) => ValueChangeCheck());
        ValueChangeCheck();
    }

    public void ValueChangeCheck()
    {
        icon.sprite = slider.value == 0f ? iconWhenZero : iconWhenNonZero;
    }
}
