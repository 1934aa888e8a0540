// Stand-in for Unity's UI and event system, part of the Unity engine stand-in: components that
// hold what is shown, and the click delivery that the start uses in place of a pointer.
using System;

namespace UnityEngine.UI
{
    /// <summary>
    /// What Image and Text share: the colour they are drawn in.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text;
        public int fontSize = 14;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public Action onClick;

        /// <summary>
        /// A click calls onClick only while the button is interactable.
        /// </summary>
        public void OnPointerClick()
        {
            if (interactable)
                onClick?.Invoke();
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Hands a pointer click on its object to the method it was given, as a prefab's event trigger
    /// does in Unity.
    /// </summary>
    public class EventTrigger : MonoBehaviour
    {
        public Action pointerClick;

        public void OnPointerClick()
        {
            pointerClick?.Invoke();
        }
    }
}
