// Stand-in for Unity's EventSystems: pointer event data and the click handler interface that the
// host's Host.Click delivers to.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public abstract class UIBehaviour : MonoBehaviour { }

	public class PointerEventData { }
}
