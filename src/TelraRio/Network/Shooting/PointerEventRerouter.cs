/*
 * Passes pointer down and up events that reach this UI object on to the EventReciever component,
 * resolving which handler interfaces it implements once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TelraRio.Network.Shooting
{
    /// <summary>
    /// Transfer action from event
    /// of UI element to another object
    /// that recieve event 
    /// </summary>
    public class PointerEventRerouter : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Component EventReciever;

        private IPointerDownHandler pointerDownReciever;
        private IPointerUpHandler pointerUpReciever;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (pointerDownReciever != null)
            {
                pointerDownReciever.OnPointerDown(eventData);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (pointerUpReciever != null)
            {
                pointerUpReciever.OnPointerUp(eventData);
            }
        }

        void Awake()
        {
            // A reciever that implements only one interface leaves the other field null, so that
            // event is dropped; a component assigned to EventReciever after Awake is not picked
            // up.
            pointerDownReciever = EventReciever as IPointerDownHandler;
            pointerUpReciever = EventReciever as IPointerUpHandler;
        }
    }
}
