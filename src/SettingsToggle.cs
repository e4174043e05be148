/*
 * Mirrors a ToggleButton's state in a label text and an icon sprite. It subscribes to the button's
 * change event in Start, then redraws from IsOn once at startup and again on each dispatched
 * change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsToggle : MonoBehaviour
{
    public ToggleButton toggleButton;
    public TextMeshProUGUI Label;
    public string LabelWhenOn;
    public string LabelWhenOff;

    public Image Icon;
    public Sprite IconWhenOn;
    public Sprite IconWhenOff;

    private void Start()
    {
        toggleButton.OnToggleChange += ValueChangeCheck;
        RefreshView();
    }

    public void ValueChangeCheck(bool isOn)
    {
        RefreshView();
    }

    public void RefreshView()
    {
        Label.text = toggleButton.IsOn ? LabelWhenOn : LabelWhenOff;
        Icon.sprite = toggleButton.IsOn ? IconWhenOn : IconWhenOff;
    }
}
