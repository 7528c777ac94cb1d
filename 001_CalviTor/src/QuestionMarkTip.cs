/*
 * Shows a localized help bubble while the pointer is over this element, fading it in and out with
 * DOTween on the bubble's CanvasGroup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class QuestionMarkTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject bubble;
    public float fadeDuration = 0.2f;
    private Tweener _fadeTweener;
    private CanvasGroup _canvasGroup;
    
    void Awake()
    {
        bubble.SetActive(false);
        _canvasGroup = bubble.GetComponent<CanvasGroup>();
    }

    public void Init(string bubbleKey)
    {
        bubble.GetComponentInChildren<I2.Loc.Localize>(true).SetTerm(bubbleKey);
        bubble.SetActive(false);
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        bubble.SetActive(true);
        // Killing the running fade before starting a new one stops a pending fade-out from
        // deactivating the bubble after the pointer comes back.
        _fadeTweener?.Kill();
        _fadeTweener = _canvasGroup.DOFade(1, fadeDuration)
            .OnComplete(() => _fadeTweener = null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // The bubble stays active during the fade-out and is deactivated only when it completes.
        bubble.SetActive(true);
        _fadeTweener?.Kill();
        _fadeTweener = _canvasGroup.DOFade(0, fadeDuration)
            .OnComplete(() =>
            {
                bubble.SetActive(false);
                _fadeTweener = null;
            });
    }
}
