/*
 * A button that flips an on/off state on each click, shows the on or off sprite on its target
 * Image and reports the new state through OnToggle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : Button
{
    public Sprite onSprite;
    public Sprite offSprite;
    public Action<bool> OnToggle;

    private bool _currentIsOn;

    protected override void Awake()
    {
        base.Awake();
        onClick.AddListener(OnButtonClick);
        // Applies the sprite for the starting state, off by default.
        SetValueWithoutNotify(_currentIsOn);
    }

    private void OnButtonClick()
    {
        _currentIsOn = !_currentIsOn;
        SetValueWithoutNotify(_currentIsOn);
        OnToggle?.Invoke(_currentIsOn);
    }

    public void SetValueWithoutNotify(bool value)
    {
        _currentIsOn = value;
        // The state is stored even when targetGraphic is not an Image; only the sprite swap is
        // skipped, with a warning.
        switch (targetGraphic)
        {
            case Image image:
            {
                if (value)
                {
                    image.sprite = onSprite;
                }
                else
                {
                    image.sprite = offSprite;
                }

                break;
            }
            default:
                Debug.LogWarning("ToggleButton targetGraphic is not Image");
                break;
        }
    }
}
