// Stand-in for UnityEngine.UI, Canvas, CanvasGroup and GUI.Label: plain holders; GUI.Label records this frame's labels.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic {
        public Texture texture;
    }

    public class Text : Graphic {
        public string text = "";
        public int fontSize = 14;
    }

    public struct Navigation {
        public Selectable selectOnUp;
        public Selectable selectOnDown;
    }

    public class Selectable : MonoBehaviour {
        public bool interactable = true;
        public Navigation navigation;

        // Interactable here and not blocked by a CanvasGroup above it.
        public bool IsInteractable() {
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>()) {
                if (g.enabled && !g.interactable) return false;
            }
            return interactable;
        }
    }

    public class Button : Selectable {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Scrollbar : Selectable {
    }

    public class InputField : Selectable {
        string current = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public string text {
            get { return current; }
            set {
                if (current == (value ?? "")) return;
                current = value ?? "";
                onValueChanged.Invoke(current);
            }
        }
    }

    public class Dropdown : Selectable {
        public class OptionData {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        public int value;
        public void ClearOptions() { options.Clear(); value = 0; }
        public void AddOptions(List<string> texts) { foreach (string t in texts) options.Add(new OptionData(t)); }
        public void RefreshShownValue() { }
    }

    public class ScrollRect : MonoBehaviour {
        public RectTransform content;
        public Scrollbar horizontalScrollbar;
        public float horizontalNormalizedPosition;
    }

    public class LayoutElement : MonoBehaviour {
        public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f;
    }

    public class Outline : MonoBehaviour {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }
}

namespace UnityEngine {
    public class Canvas : Behaviour {
        public int sortingOrder;
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Font : Object {
    }

    public class GUIStyleState {
        public Color textColor;
    }

    public class GUIStyle {
        public int fontSize;
        public Font font;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI {
        // Label texts drawn by OnGUI since the last BeginFrame (the host clears it before each OnGUI pass).
        public static readonly List<string> DrawnLabels = new List<string>();
        public static void BeginFrame() { DrawnLabels.Clear(); }
        public static void Label(Rect position, string text, GUIStyle style) { DrawnLabels.Add(text); }
    }
}
