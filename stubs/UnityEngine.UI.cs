// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): only the
// members that the project calls. Here buttons are clicked by name, never under the pointer.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // a list, so that a clone gets listeners of its own
    public class UnityEvent : List<UnityAction>
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() => ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;

        void Awake() => current = this;

        public bool IsPointerOverGameObject() => false;
    }
}
