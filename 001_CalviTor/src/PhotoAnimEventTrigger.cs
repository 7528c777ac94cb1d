/*
 * Relays notice fade calls to the Gallery singleton, passing this GameObject when the fade-out
 * completes.
 */
using UnityEngine;

public class PhotoAnimEventTrigger : MonoBehaviour
{
    void TriggerNoticeFadeBegin()
    {
        Gallery.Instance.NoticeFadeOutBegin();
    }

    void TriggerNoticeFadeOutComplete()
    {
        Gallery.Instance.NoticeFadeOutComplete(this.gameObject);
    }
}
