/*
 * Drags the frameless window by this area, passing the pointer's offset from the window's top-left
 * corner, taken on press, to BorderlessWindow.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TopbarDragArea : MonoBehaviour, IDragHandler, IPointerDownHandler
{
    private int _offsetX;
    private int _offsetY;

    public void OnDrag(PointerEventData data)
    {
        if (!BorderlessWindow.framed)
        {
            BorderlessWindow.SetWindowToMousePosition(_offsetX, _offsetY, Mathf.RoundToInt(Screen.currentResolution.height*0.95f));
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _offsetX = -(int)Input.mousePosition.x;
        // Mouse y counts from the bottom; e.g. mouse (100, 600) in a 675-high window gives offsets
        // (-100, -75).
        _offsetY = (int)Input.mousePosition.y - Screen.height;
    }
}
