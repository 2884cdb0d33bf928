// Stand-in for UnityEngine.EventSystems' message delivery: ExecuteEvents.Execute calls every active, enabled
// component of the target that implements the handler interface.
using System.Collections.Generic;
using InControl;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler { }

    public class BaseEventData {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public static class ExecuteEvents {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
            if (target == null) return false;
            var handlers = new List<T>();
            foreach (Component c in target.GetComponents<Component>()) {
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
            }
            foreach (T h in handlers) {
                try {
                    functor(h, eventData);
                } catch (System.Exception ex) {
                    Debug.LogException(ex);
                }
            }
            return handlers.Count > 0;
        }
    }

    // The UI's event system: which object is selected. While navigation events are sent, the arrow keys or the active
    // pad's DPad move the selection along its up/down links, and Return or Action1 clicks a selected button. The
    // stand-in's pointer is over the UI only when the host says so.
    public class EventSystem : MonoBehaviour {
        public static EventSystem current { get; set; }
        public static bool PointerOverUI;
        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;
        void OnEnable() { current = this; }
        public bool IsPointerOverGameObject() { return PointerOverUI; }
        GameObject selected;
        public void SetSelectedGameObject(GameObject selected) { this.selected = selected; }

        void Update() {
            Selectable s = selected != null && sendNavigationEvents ? selected.GetComponent<Selectable>() : null;
            if (s == null || !s.isActiveAndEnabled) return;
            InputDevice pad = InputManager.ActiveDevice;
            Selectable next = Input.GetKeyDown(KeyCode.UpArrow) || pad.GetControl(InputControlType.DPadUp).WasPressed ? s.navigation.selectOnUp
                : Input.GetKeyDown(KeyCode.DownArrow) || pad.GetControl(InputControlType.DPadDown).WasPressed ? s.navigation.selectOnDown : null;
            if (next != null && next.isActiveAndEnabled) selected = next.gameObject;
            else if ((Input.GetKeyDown(KeyCode.Return) || pad.Action1.WasPressed) && s is Button button && button.IsInteractable()) button.onClick.Invoke();
        }
    }
}
