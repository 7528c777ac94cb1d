// Stand-in for the EasyMessageBox asset (SolteVo.UI.EasyMessageBox): shows a box named "MessageBox"
// with "Title" and "Message" texts, an optional InputField "Input" and up to three buttons
// "Button1".."Button3"; a click runs the button's callback and closes the box.
global using MessageBox = SolteVo.UI.MessageBox;

using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolteVo.UI
{
    public static class EasyMessageBox
    {
        static GameObject _canvas;

        // Positions named pN are ones the launcher never fills; animations, layout, dragging and the
        // call behaviour are presentation only and have nothing to do here.
        public static void Show(string message, object p1, object p2, string title, bool p4, object p5,
            string button1Text, Action button1Action, object p8 = null,
            string button2Text = null, Action button2Action = null, object p11 = null,
            string button3Text = null, Action button3Action = null, object p14 = null,
            object p15 = null, bool p16 = false, string inputPlaceholder = null, object p18 = null, object p19 = null,
            object p20 = null, Action<string, string> inputCallback = null,
            MessageBox.Buttons defaultButton = MessageBox.Buttons.Button1,
            MessageBox.InAnimationTypes inAnimation = MessageBox.InAnimationTypes.None, object p24 = null, object p25 = null,
            MessageBox.OutAnimationTypes outAnimation = MessageBox.OutAnimationTypes.None, object p27 = null,
            MessageBox.MessageLayout layout = MessageBox.MessageLayout.Horizontal,
            MessageBox.MultipleCallBehaviours callBehaviour = MessageBox.MultipleCallBehaviours.ShowNewInstance,
            MessageBox.DragTypes dragType = MessageBox.DragTypes.TitleOnly, int p31 = 0)
        {
            if (_canvas == null)
            {
                _canvas = new GameObject("MessageBoxCanvas");
                _canvas.AddComponent<Canvas>();
            }
            var box = new GameObject("MessageBox");
            box.transform.SetParent(_canvas.transform);
            AddText(box, "Title", title ?? "");
            AddText(box, "Message", message);

            InputField input = null;
            if (inputCallback != null)
            {
                var inputObject = new GameObject("Input");
                inputObject.transform.SetParent(box.transform);
                input = inputObject.AddComponent<InputField>();
                AddText(inputObject, "Placeholder", inputPlaceholder ?? "");
            }

            AddButton(box, "Button1", button1Text, () =>
            {
                button1Action?.Invoke();
                if (input != null)
                {
                    inputCallback(input.text, null);
                }
            });
            AddButton(box, "Button2", button2Text, button2Action);
            AddButton(box, "Button3", button3Text, button3Action);
            Debug.Log("MessageBox: " + (title == null ? "" : title + ": ") + message);
        }

        static void AddText(GameObject parent, string name, string text)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            go.AddComponent<Text>().text = text;
        }

        static void AddButton(GameObject box, string name, string caption, Action action)
        {
            if (caption == null)
            {
                return;
            }
            var go = new GameObject(name);
            go.transform.SetParent(box.transform);
            AddText(go, "Text", caption);
            go.AddComponent<Button>().onClick.AddListener(() =>
            {
                UnityEngine.Object.Destroy(box);
                action?.Invoke();
            });
        }
    }
}
