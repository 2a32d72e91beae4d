/*
 * Holds the world marks currently registered for the UI; the last controller to wake becomes
 * Instance. Adding the same mark twice lists it twice, and UnRegisterMark removes only one
 * occurrence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.UIMark
{
    public class UIMarkController : MonoBehaviour
    {
        public static UIMarkController Instance;
        public readonly List<UIMarkPointInWorld> Marks = new List<UIMarkPointInWorld>();

        private void Awake()
        {
            Instance = this;
        }

        public void RegisterMark(UIMarkPointInWorld mark)
        {
            Marks.Add(mark);
        }

        public void UnRegisterMark(UIMarkPointInWorld mark)
        {
            Marks.Remove(mark);
        }
    }
}
