// Stand-in for the Unity engine: the host's input and text "screen" (typed lines that act as the
// pointer and keyboard on named objects, and `dump` of the active objects with their states).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static IEnumerable<T> All<T>() => behaviours.OfType<T>();

        public static string Execute(string line)
        {
            var saved = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { Command(line.Trim()); }
            catch (FormatException e) { Console.WriteLine("[Screen] " + e.Message); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Console.SetOut(saved); }
            return output.ToString();
        }

        // "name" or "Parent/Child" is the first active match; "name#2" the second, as clones share a name.
        internal static GameObject Find(string path, bool includeInactive = false)
        {
            int hash = path.LastIndexOf('#'), index = 1;
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out index)) path = path.Substring(0, hash);
            else index = 1;
            var parts = path.Trim('/').Split('/');
            var found = new List<GameObject>();
            foreach (var root in roots.ToArray())
                FindIn(root, parts, includeInactive, found);
            return found.Count >= index && index > 0 ? found[index - 1] : null;
        }

        static void FindIn(GameObject go, string[] parts, bool includeInactive, List<GameObject> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            var t = go.transform;
            for (int i = parts.Length - 1; i >= 0 && !(t is null) && t.go.name == parts[i]; i--, t = t.parentT)
                if (i == 0) found.Add(go);
            foreach (var child in go.transform.children.ToArray())
                FindIn(child.go, parts, includeInactive, found);
        }

        static void Command(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            GameObject go;
            switch (verb)
            {
                case "":
                    return;
                case "dump":
                    foreach (var root in roots.ToArray()) Dump(root, 0);
                    foreach (var entry in GUILayout.lastFrame) Console.WriteLine("[GUI] " + entry);
                    return;
                case "quit":
                    Application.Quit();
                    return;
                case "click":
                    if (Find(Unquote(rest)) == null && GUILayout.lastFrame.Contains("  button " + rest))
                    {
                        GUILayout.clicks.Add(rest);
                        return;
                    }
                    if ((go = Need(rest)) == null) return;
                    var button = go.GetComponent<Button>();
                    var toggle = go.GetComponent<Toggle>();
                    var dropdown = go.GetComponent<Dropdown>();
                    if (button && button.isActiveAndEnabled && button.interactable) button.onClick.Invoke();
                    else if (toggle && toggle.isActiveAndEnabled && toggle.interactable) toggle.isOn = !toggle.isOn;
                    else if (dropdown && dropdown.isActiveAndEnabled && dropdown.interactable) dropdown.Show();
                    else Console.WriteLine("[Screen] " + rest + ": nothing interactable to click");
                    return;
                case "select":
                    var args = Split(ref rest, 1);
                    var list = Need<Dropdown>(Need(rest));
                    if (list) list.value = int.Parse(args[0]);
                    return;
                case "type":
                    int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ');
                    if (end <= 0) end = rest.Length;
                    var field = Need<InputField>(Need(rest.Substring(0, end)));
                    if (!field) return;
                    field.text = rest.Substring(end).Trim();
                    field.onEndEdit.Invoke(field.text);
                    return;
                case "enter":
                case "exit":
                    if ((go = Need(rest)) == null) return;
                    var data = new PointerEventData(EventSystem.current);
                    // Only the named object's own active components get the event, whereas Unity's
                    // EventSystem also sends enter and exit to every parent the pointer moves into
                    // or out of.
                    foreach (var c in go.components.ToArray())
                        if (c is Behaviour b && b.isActiveAndEnabled)
                        {
                            if (verb == "enter" && c is IPointerEnterHandler enter) enter.OnPointerEnter(data);
                            if (verb == "exit" && c is IPointerExitHandler exit) exit.OnPointerExit(data);
                        }
                    return;
                case "drag":
                    // drag <obj> <x> <y> [<x2> <y2>]: pointer down at (x,y), then dragged to (x2,y2) (or where pressed).
                    var xy = Split(ref rest, Enumerable.Reverse(rest.Split(' ')).TakeWhile(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _)).Count() >= 4 ? 4 : 2)
                        .Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    if ((go = Need(rest)) == null) return;
                    var pointer = new PointerEventData(EventSystem.current);
                    Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                    // The press and the drag go only to the named object's own components, with no
                    // begin-drag, pointer-up or end-drag call, whereas Unity's EventSystem sends
                    // OnPointerDown to the nearest handler up the hierarchy and calls OnBeginDrag
                    // before the first OnDrag.
                    foreach (var c in go.components.ToArray())
                        if (c is Behaviour b && b.isActiveAndEnabled && c is IPointerDownHandler down) down.OnPointerDown(pointer);
                    Input.mousePosition = new Vector3(xy[xy.Length - 2], xy[xy.Length - 1], 0);
                    foreach (var c in go.components.ToArray())
                        if (c is Behaviour b && b.isActiveAndEnabled && c is IDragHandler drag) drag.OnDrag(pointer);
                    return;
                default:
                    Console.WriteLine("[Screen] unknown command '" + verb + "' (click, select, type, enter, exit, drag, dump, quit)");
                    return;
            }
        }

        static string Unquote(string s) => s.Trim().Trim('"');

        static string[] Split(ref string rest, int count)
        {
            var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length <= count) throw new FormatException("expected an object and " + count + " value(s)");
            rest = string.Join(" ", words.Take(words.Length - count));
            return words.Skip(words.Length - count).ToArray();
        }

        static GameObject Need(string name)
        {
            var go = Find(Unquote(name));
            if (go == null) Console.WriteLine("[Screen] no active object '" + Unquote(name) + "'");
            return go;
        }

        static T Need<T>(GameObject go) where T : Component
        {
            var c = go == null ? null : go.GetComponent<T>();
            if (go != null && c == null) Console.WriteLine("[Screen] " + go.name + " has no " + typeof(T).Name);
            return c;
        }

        static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";
        static string Num(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);

        static void Dump(GameObject go, int depth)
        {
            if (!go.activeInHierarchy) return;
            var line = new StringBuilder(new string(' ', depth * 2)).Append(go.name);
            foreach (var c in go.components)
            {
                string state = null;
                switch (c)
                {
                    case Text t: state = "Text " + Quote(t.text); break;
                    case TextMeshProUGUI m: state = "TMP " + Quote(m.text); break;
                    case Button b: state = "Button interactable=" + (b.interactable ? "true" : "false"); break;
                    case Toggle t: state = "Toggle isOn=" + (t.isOn ? "true" : "false"); break;
                    case Dropdown d: state = "Dropdown value=" + d.value + " options=[" + string.Join(", ", d.options.Select(o => Quote(o.text ?? ""))) + "]"; break;
                    case InputField f: state = "InputField " + Quote(f.text); break;
                    case Slider s: state = "Slider value=" + Num(s.value); break;
                    case Image i when i.fillSet: state = "Image fill=" + Num(i.fillAmount); break;
                }
                if (c is Selectable sel && !(c is Button) && !sel.interactable) state += " interactable=false";
                if (state != null) line.Append(" | ").Append(state);
            }
            Console.WriteLine(line);
            foreach (var child in go.transform.children.ToArray()) Dump(child.go, depth + 1);
        }
    }
}
