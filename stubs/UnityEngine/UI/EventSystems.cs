// Stand-in for UnityEngine.EventSystems: the UI base behaviour and the pointer handlers the console "click" calls.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }
}
