// Stand-in for UnityEngine.EventSystems' message delivery: ExecuteEvents.Execute calls every active, enabled
// component of the target that implements the handler interface.
using System.Collections.Generic;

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

    // The UI's event system: which object is selected; the stand-in's pointer is over the UI only when the host says so.
    public class EventSystem : MonoBehaviour {
        public static EventSystem current { get; set; }
        public static bool PointerOverUI;
        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;
        void OnEnable() { current = this; }
        public bool IsPointerOverGameObject() { return PointerOverUI; }
        public void SetSelectedGameObject(GameObject selected) { }
    }
}
