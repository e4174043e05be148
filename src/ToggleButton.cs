/*
 * Holds an on/off flag and shows the sprite that matches it. Toggle always raises OnToggleChange
 * with the new state, while SetState raises it only when dispatchEvent is true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
    public event Action<bool> OnToggleChange;
    public Image Sprite;
    public Sprite SpriteOn;
    public Sprite SpriteOff;

    /// <summary>
    /// Starts on, and Awake draws this icon before any SetState call.
    /// </summary>
    public bool IsOn = true;

    private void Awake()
    {
        RefreshIcon();
    }

    public void SetState(bool on, bool dispatchEvent = false)
    {
        IsOn = on;
        RefreshIcon();
        if (dispatchEvent)
        {
            DispatchChangeEvent();
        }
    }

    public void Toggle()
    {
        IsOn = !IsOn;
        RefreshIcon();
        DispatchChangeEvent();
    }

    private void DispatchChangeEvent()
    {
        OnToggleChange?.Invoke(IsOn);
    }

    private void RefreshIcon()
    {
        Sprite.sprite = IsOn ? SpriteOn : SpriteOff;
    }
}
