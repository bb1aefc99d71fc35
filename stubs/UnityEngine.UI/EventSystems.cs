// Stand-in for UnityEngine.EventSystems (headless): UIBehaviour, the current EventSystem, pointer event data and the handler interfaces.
namespace UnityEngine.EventSystems
{
    // The base of the UI components. Its messages are virtual; a subclass may override them or,
    // as some of the game's scripts do, hide them with its own.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    // The first enabled EventSystem is the current one.
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        static EventSystem()
        {
            EngineHost.Resetting += () => s_Current = null;
        }

        public static EventSystem current
        {
            get { return s_Current; }
            set { s_Current = value; }
        }

        protected override void OnEnable()
        {
            if (s_Current == null) s_Current = this;
        }

        protected override void OnDisable()
        {
            if (s_Current == this) s_Current = null;
        }
    }

    public enum MoveDirection { Left, Up, Right }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; private set; }
    }

    // Always the left button: the game never sets another.
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 delta { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
