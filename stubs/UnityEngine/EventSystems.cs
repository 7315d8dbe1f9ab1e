// Stand-in for Unity's EventSystems: pointer event data and the click handler interface that the
// host's Host.Click delivers to.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour { }

	public class BaseEventData
	{
		public EventSystem currentEventSystem { get; }
		public BaseEventData(EventSystem eventSystem) { currentEventSystem = eventSystem; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public Vector2 position { get; set; }
		public InputButton button { get; set; } = InputButton.Left;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
