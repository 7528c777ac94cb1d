/*
 * Shows the given text without raising change events, then replaces any earlier end-edit listener
 * so only the latest callback gets the submitted value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InputFieldControl : MonoBehaviour
{
    public InputField inputField;

    public void Initialize(string text, Action<string> onValueSubmitted)
    {
        inputField.SetTextWithoutNotify(text);
        inputField.onEndEdit.RemoveAllListeners();
        inputField.onEndEdit.AddListener(value =>
        {
            onValueSubmitted?.Invoke(value);
        });
    }
}
