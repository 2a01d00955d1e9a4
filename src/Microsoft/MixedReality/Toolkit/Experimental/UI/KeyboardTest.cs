/*
 * Opens a NonNativeKeyboard when the attached TMP input field is pressed and copies each text
 * update into that field. On close or submit it removes its handlers and closes the keyboard.
 */
using System;
using Microsoft.MixedReality.Toolkit.Input;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Microsoft.MixedReality.Toolkit.Experimental.UI
{
    [RequireComponent(typeof(TMP_InputField))]
    public class KeyboardTest : MonoBehaviour, IPointerDownHandler
    {
        [Experimental]
        [SerializeField]
        private NonNativeKeyboard keyboard = null;
        public void OnPointerDown(PointerEventData eventData)
        {
            keyboard.PresentKeyboard();

            // Handlers are attached on each press and removed in DisableKeyboard, so one open and
            // close cycle leaves no subscriptions behind.
            keyboard.OnClosed += DisableKeyboard;
            keyboard.OnTextSubmitted += DisableKeyboard;

            keyboard.OnTextUpdated += UpdateText;
        }

        private void UpdateText(string text)
        {
            GetComponent<TMP_InputField>().text = text;
        }
        private void DisableKeyboard(object sender, EventArgs e)
        {
            keyboard.OnTextUpdated -= UpdateText;
            keyboard.OnClosed -= DisableKeyboard;
            keyboard.OnTextSubmitted -= DisableKeyboard;

            keyboard.Close();
        }
    }
}
