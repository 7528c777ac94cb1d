// Stand-in for the Windows window calls (BorderlessWindow): the window is the host's, so this keeps its state,
// logs each call and shows the state as the text of a "Window" object in the engine's dump.
using UnityEngine;
using UnityEngine.UI;

public static class BorderlessWindow
{
    private enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    public static bool framed = true;

    private static WindowState _state = WindowState.Normal;
    private static int _x;
    private static int _y;
    private static Text _view;

    public static void SetFramelessWindow()
    {
        framed = false;
        Changed("SetFramelessWindow");
    }

    public static void MinimizeWindow()
    {
        _state = WindowState.Minimized;
        Changed("MinimizeWindow");
    }

    public static void MaximizeWindow()
    {
        _state = WindowState.Maximized;
        Changed("MaximizeWindow");
    }

    public static void RestoreWindow()
    {
        _state = WindowState.Normal;
        Changed("RestoreWindow");
    }

    // Puts the window's top-left at the pointer plus the offset (the pointer's distance from that corner, negated),
    // keeping the top no lower than maxHeight.
    public static void SetWindowToMousePosition(int offsetX, int offsetY, int maxHeight)
    {
        int pointerX = _x + (int)Input.mousePosition.x;
        int pointerY = _y + Screen.height - (int)Input.mousePosition.y;
        _x = pointerX + offsetX;
        _y = System.Math.Min(pointerY + offsetY, maxHeight);
        Changed("SetWindowToMousePosition");
    }

    private static void Changed(string call)
    {
        string state = "framed=" + framed + " state=" + _state + " pos=(" + _x + "," + _y + ")";
        Debug.Log("BorderlessWindow." + call + ": " + state);
        if (_view == null)
        {
            _view = new GameObject("Window").AddComponent<Text>();
        }
        _view.text = state;
    }
}
