using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Photon.Chat.UtilityScripts
{
    /// <summary>
    /// Provides color transitions for text elements in response to mouse hover events.
    /// 
    /// Documentation: https://doc.photonengine.com/en-us/chat/current/getting-started/ui-utilities
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        /// <summary>
        /// Cached in Awake. RequireComponent guarantees that a Text is present.
        /// </summary>
        private Text _text;
        /// <summary>
        /// Both colors can be overridden in the Inspector.
        /// </summary>
        public Color NormalColor = Color.white;
        public Color HoverColor = Color.black;

        /// <summary>
        /// Optional, can be null. If set, color transition only happen when this button IsInteractable()
        /// </summary>
        public Selectable Selectable;

        /// <summary>
        /// Called when the script instance is being loaded.
        /// store reference to attached text component
        /// </summary>
        public void Awake() {
            this._text = GetComponent<Text>();
        }

        /// <summary>
        /// Called when the object becomes enabled and active.
        /// Set text color to normal when enabling
        /// </summary>
        public void OnEnable() {
            // Resetting on both enable and disable keeps the text from staying in HoverColor when
            // the pointer left while the object was inactive.
            this._text.color = this.NormalColor;
        }

        /// <summary>
        /// Called when the behaviour becomes disabled.
        /// Set text color to normal when disabling
        /// </summary>
        public void OnDisable() {
            this._text.color = this.NormalColor;
        }

        /// <summary>
        /// Handler for UI event system, called when mouse starts hovering over text
        /// </summary>
        /// <param name="eventData">Mouse pointer event data</param>
        public void OnPointerEnter(PointerEventData eventData) {
            // While Selectable is not interactable, hovering leaves the color unchanged.
            if (this.Selectable == null || this.Selectable.IsInteractable()) {
                this._text.color = this.HoverColor;
            }
        }

        /// <summary>
        /// Handler for UI event system, called when mouse stops hovering over text
        /// </summary>
        /// <param name="eventData">Mouse pointer event data</param>
        public void OnPointerExit(PointerEventData eventData) {
            // If Selectable becomes non-interactable during a hover, exit keeps HoverColor until
            // OnEnable or OnDisable resets it.
            if (this.Selectable == null || this.Selectable.IsInteractable()) {
                this._text.color = this.NormalColor;
            }
        }   // implementing IPointerEnterHandler and IPointerExitHandler provides automatically created Triggers (in Unity 4.3 and up)
    }
}
