/*
 * Drives an Animator's "focused" bool on or off; the parameter hash is computed once in Awake, and
 * the calls do nothing when no Animator is attached.
 */
using UnityEngine;

public class ShadowControl : MonoBehaviour
{
    private Animator anim;
    private int hash;

    private void Awake()
    {
        anim = gameObject.GetComponent<Animator>();
        hash = Animator.StringToHash("focused");
    }

    public void FocusOn()
    {
        if (anim != null)
        {
            anim.SetBool(hash, true);
        }
    }

    public void FocusOff()
    {
        if (anim != null)
        {
            anim.SetBool(hash, false);
        }
    }
}
