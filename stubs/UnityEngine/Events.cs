// Stand-in for UnityEngine.Events: UnityEvent and UnityAction; runtime listeners are not copied by Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent {
        [NonSerialized] List<UnityAction> calls;
        public void AddListener(UnityAction call) { (calls ?? (calls = new List<UnityAction>())).Add(call); }
        public void Invoke() {
            if (calls == null) return;
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> {
        [NonSerialized] List<UnityAction<T0>> calls;
        public void AddListener(UnityAction<T0> call) { (calls ?? (calls = new List<UnityAction<T0>>())).Add(call); }
        public void Invoke(T0 arg0) {
            if (calls == null) return;
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}
