/*
 * Animates a UI Text as a loading ellipsis, adding one dot each half second of real time and
 * clearing the text once it holds three characters.
 */
using UnityEngine;
using UnityEngine.UI;

public class DotAnim : MonoBehaviour
{
    private Text uiText;

    private float interval = 0.5f;

    private bool hasText = false;

    private float lastTickTime = 0;

    void Awake()
    {
        uiText = gameObject.GetComponent<Text>();
        if(uiText)
            hasText = true;
    }

    void Update()
    {
        if (!hasText)
            return;

        // Real time since startup ignores Time.timeScale, so the dots keep cycling while the game
        // is paused.
        if (Time.realtimeSinceStartup - lastTickTime > interval)
        {
            lastTickTime = Time.realtimeSinceStartup;
            if (uiText.text.Length >= 3)
            {
                uiText.text = "";
            }
            else
            {
                uiText.text += ".";
            }
        }
    }
    
}
