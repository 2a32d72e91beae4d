// Stand-in for the screen, touch and keyboard: typed lines print the active UI and press its controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class ConsoleCommands
    {
        // What the game shows of a moving body on "screen" besides its place, e.g. its health.
        public static Func<GameObject, string> DescribeWorldObject;

        public static bool Execute(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "screen":
                    Walk((go, path) =>
                    {
                        if (go.transform is RectTransform || go.GetComponent<UIBehaviour>() != null)
                        {
                            Console.WriteLine(path + Describe(go));
                        }
                        else if (go.GetComponent<Rigidbody>() != null)
                        {
                            // No renderer: a body in the world is shown by its place, what the game tells of it and its
                            // shown parts.
                            Vector3 p = go.transform.position;
                            Console.WriteLine(FormattableString.Invariant($"{path} @ ({p.x:0.0}, {p.y:0.0}, {p.z:0.0}){DescribeWorldObject?.Invoke(go)}")
                                + " [" + string.Join(", ", go.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)) + "]");
                        }
                    });
                    return true;
                case "click":
                    Click(arg);
                    return true;
                case "type":
                    TypeText(arg);
                    return true;
                case "drag":
                    Drag(arg);
                    return true;
                case "axis":
                    string[] axis = arg.Split(' ');
                    if (axis.Length == 2 && float.TryParse(axis[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
                    {
                        Input.SetAxis(axis[0], value);
                    }
                    else
                    {
                        Console.WriteLine("usage: axis <name> <value>");
                    }
                    return true;
                case "key":
                    if (Enum.TryParse(arg, true, out KeyCode key))
                    {
                        Input.Press(key);
                    }
                    else
                    {
                        Console.WriteLine("unknown key " + arg);
                    }
                    return true;
            }
            return false;
        }

        private static string Describe(GameObject go)
        {
            var sb = new StringBuilder();
            foreach (var c in go.GetComponents<UIBehaviour>().Where(c => c.enabled))
            {
                switch (c)
                {
                    case Text t:
                        sb.Append(" \"" + t.text.Replace("\n", "\\n") + "\"");
                        break;
                    case InputField f:
                        sb.Append(" [input \"" + f.text + "\"]");
                        break;
                    case Toggle g:
                        sb.Append(g.isOn ? " [x]" : " [ ]");
                        break;
                    case Slider s:
                        sb.Append(" [slider " + s.value + "/" + s.maxValue + "]");
                        break;
                    case Image i:
                        // The picture by its sprite's name, and a tint other than white.
                        if (i.sprite != null)
                        {
                            sb.Append(" [image " + i.sprite.name + "]");
                        }
                        if (i.color.r != 1f || i.color.g != 1f || i.color.b != 1f)
                        {
                            sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " [color {0:0.##} {1:0.##} {2:0.##}]", i.color.r, i.color.g, i.color.b));
                        }
                        break;
                    case Button b:
                        sb.Append(b.interactable ? " [button]" : " [button, disabled]");
                        break;
                }
            }
            return sb.ToString();
        }

        // Like Unity's pointer events: the nearest object up the hierarchy that handles the press gets down, up and click.
        private static void Click(string path)
        {
            GameObject go = FindActive(path);
            if (go == null)
            {
                Console.WriteLine("no active object " + path);
                return;
            }
            var data = new PointerEventData { position = new Vector2(go.transform.position.x, go.transform.position.y) };
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<Component>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToArray();
                if (!handlers.Any(c => c is IPointerDownHandler || c is Selectable))
                {
                    continue;
                }
                foreach (var h in handlers.OfType<IPointerDownHandler>())
                {
                    h.OnPointerDown(data);
                }
                foreach (var h in handlers.OfType<IPointerUpHandler>())
                {
                    h.OnPointerUp(data);
                }
                // No IPointerClickHandler gets OnPointerClick here; only interactable Buttons and
                // Toggles react, unlike Unity, which sends the click to the nearest click handler.
                foreach (var s in handlers.OfType<Selectable>().Where(s => s.interactable))
                {
                    if (s is Button button)
                    {
                        button.onClick.Invoke();
                    }
                    else if (s is Toggle toggle)
                    {
                        toggle.isOn = !toggle.isOn;
                    }
                }
                return;
            }
            // Outside the UI, Unity sends mouse messages to an object with a collider.
            if (go.GetComponent<Collider>() != null)
            {
                go.SendMessage("OnMouseDown");
                // OnMouseUpAsButton, which Unity also sends when the press ends over the same
                // collider, is not sent.
                go.SendMessage("OnMouseUp");
            }
            else
            {
                Console.WriteLine("nothing to click on " + path);
            }
        }

        // A swipe of dx, dy pixels from the object: pointer down and up on the UI, or a mouse press on an object with a
        // collider that moves the mouse in this frame and is released at its end.
        private static void Drag(string arg)
        {
            string[] parts = arg.Split(' ');
            float dx = 0, dy = 0;
            GameObject go = parts.Length >= 3 && float.TryParse(parts[parts.Length - 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dx)
                && float.TryParse(parts[parts.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dy)
                ? FindActive(string.Join(" ", parts.Take(parts.Length - 2))) : null;
            if (go == null)
            {
                Console.WriteLine("usage: drag <active object path> <dx> <dy>");
                return;
            }
            var down = new Vector2(go.transform.position.x, go.transform.position.y);
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<Component>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToArray();
                // Only pointer down and up are sent; IBeginDragHandler, IDragHandler and
                // IEndDragHandler get nothing, unlike Unity's event system during a drag.
                if (!handlers.Any(c => c is IPointerDownHandler || c is IPointerUpHandler))
                {
                    continue;
                }
                foreach (var h in handlers.OfType<IPointerDownHandler>())
                {
                    h.OnPointerDown(new PointerEventData { position = down });
                }
                foreach (var h in handlers.OfType<IPointerUpHandler>())
                {
                    h.OnPointerUp(new PointerEventData { position = new Vector2(down.x + dx, down.y + dy) });
                }
                return;
            }
            if (go.GetComponent<Collider>() == null)
            {
                Console.WriteLine("nothing to drag on " + arg);
                return;
            }
            // No OnMouseDrag is sent while the press lasts, unlike Unity, which sends it every
            // frame the mouse stays down after OnMouseDown.
            go.SendMessage("OnMouseDown");
            Input.mousePosition += new Vector3(dx, dy, 0);
            Action up = null;
            up = () =>
            {
                EngineLoop.EndOfFrameHooks.Remove(up);
                if (go)
                {
                    go.SendMessage("OnMouseUp");
                }
            };
            EngineLoop.EndOfFrameHooks.Add(up);
        }

        // The path may hold spaces: the first prefix naming an active input field is the path, the rest the text.
        private static void TypeText(string arg)
        {
            for (int i = 0; i <= arg.Length; i++)
            {
                if (i < arg.Length && arg[i] != ' ')
                {
                    continue;
                }
                GameObject go = FindActive(arg.Substring(0, i));
                InputField field = go != null ? go.GetComponent<InputField>() : null;
                if (field != null && field.isActiveAndEnabled && field.interactable)
                {
                    field.text = i < arg.Length ? arg.Substring(i + 1) : string.Empty;
                    field.onEndEdit.Invoke(field.text);
                    return;
                }
            }
            Console.WriteLine("no active input field in " + arg);
        }

        private static GameObject FindActive(string path)
        {
            GameObject found = null;
            Walk((go, p) =>
            {
                if (found == null && p == path)
                {
                    found = go;
                }
            });
            return found;
        }

        private static void Walk(Action<GameObject, string> visit)
        {
            Visit(Object.FindObjectsOfType<Transform>().Where(t => t.parent == null), string.Empty, visit);
        }

        // Active objects depth-first; a repeated sibling name gets "#2", "#3", ...
        private static void Visit(IEnumerable<Transform> level, string prefix, Action<GameObject, string> visit)
        {
            var seen = new Dictionary<string, int>();
            foreach (Transform t in level.ToArray())
            {
                if (!t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                seen.TryGetValue(t.name, out int n);
                seen[t.name] = ++n;
                string path = prefix + t.name + (n > 1 ? "#" + n : string.Empty);
                visit(t.gameObject, path);
                Visit(t.Cast<Transform>(), path + "/", visit);
            }
        }
    }
}
