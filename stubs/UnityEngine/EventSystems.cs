// Stand-in for the Unity engine: UnityEngine.EventSystems, the selection and the pointer handlers. The host
// sends pointer events through Engine.Click, PointerEnter and PointerExit.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public EventSystem currentInputModule { get; }
        public BaseEventData(EventSystem eventSystem) { currentInputModule = eventSystem; }
        public GameObject selectedObject => EventSystem.current?.currentSelectedGameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public int clickCount { get; set; } = 1;
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    /// <summary>The scene's event system: the enabled one is current, and it holds the selected object.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
    }
}
