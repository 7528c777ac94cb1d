/*
 * An Image that also carries a slide state and its scaling tween.
 */
using DG.Tweening;
using UnityEngine.UI;

public class SlideHolder : Image
{
    public SlideHolderState State { get; set; }
    public Tweener ScalingTween { get; set; }
}
