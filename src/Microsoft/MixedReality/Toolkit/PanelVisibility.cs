/*
 * Shows a dialog panel on Start and hides it after either its yes or its no button is clicked;
 * each button first runs a handler that only logs. Hand presses go to an Interactable, taken from
 * the same object when none is assigned. InteractableOnClick decides whether a touch or a
 * completed press fires its click.
 */
using UnityEngine;
using UnityEngine.UI;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using UnityEngine.SceneManagement;
using Photon.Realtime;
using Microsoft.MixedReality.Toolkit;

namespace Microsoft.MixedReality.Toolkit
{
    // Bu script'i bir panel üzerine atayın ve Inspector'dan butonları set edin.
    public class PanelVisibility : MonoBehaviourPunCallbacks
    {
        // Mevcut panel
        // Karar iletişim paneli
        // Evet butonu
        // Hayır Butonu
        public Interactable routingTarget;
        /// <summary>
        /// Activated in Start and deactivated by both button handlers.
        /// </summary>
        public GameObject dialogBox;
        public Button yesButton;
        public Button noButton;
        public enum PhysicalPressEventBehavior
        {
            EventOnClickCompletion,
            EventOnPress,
            EventOnTouch
        }

        public PhysicalPressEventBehavior InteractableOnClick;
        void Start()
        {
            // Butonlara event listener ekleme
            yesButton.onClick.AddListener(OnYesButtonClicked);
            noButton.onClick.AddListener(OnNoButtonClicked);
            OpenChoiceDialogSmall();
        }

        public void OpenChoiceDialogSmall()
        {
            dialogBox.SetActive(true);
        }

        void OnYesButtonClicked()
        {
            // Yes butonuna basıldığında gerçekleşecek işlemler
            Debug.Log("Yes butonuna basıldı.");
            YesFunction();
            dialogBox.SetActive(false);
        }

        void OnNoButtonClicked()
        {
            // No butonuna basıldığında gerçekleşecek işlemler
            Debug.Log("No butonuna basıldı.");
            NoFunction();
            dialogBox.SetActive(false);
        }

        void YesFunction()
        {
            Debug.Log("YesFunction() çağrıldı.");

        }

        void NoFunction()
        {
            Debug.Log("NoFunction() çağrıldı.");

        }

        /// <summary>
        /// Runs before Start, so the fallback Interactable is in place before any later code reads
        /// routingTarget.
        /// </summary>
        private void Awake()
        {
            if (routingTarget == null)
            {
                routingTarget = GetComponent<Interactable>();
            }
        }

        private bool CanRouteInput()
        {
            return routingTarget != null && routingTarget.IsEnabled;
        }

        /// <summary>
        /// Only EventOnTouch clicks here, with the press flag raised just around TriggerOnClick;
        /// HasPhysicalTouch stays true until OnHandPressCompleted clears it.
        /// </summary>
        public void OnHandPressTouched()
        {
            if (CanRouteInput())
            {
                routingTarget.HasPhysicalTouch = true;
                if (InteractableOnClick == PhysicalPressEventBehavior.EventOnTouch)
                {
                    routingTarget.HasPress = true;
                    routingTarget.TriggerOnClick();
                    routingTarget.HasPress = false;
                }
            }
        }
        public void OnHandPressCompleted()
        {
            if (CanRouteInput())
            {
                routingTarget.HasPhysicalTouch = true;
                routingTarget.HasPress = true;
                // Only EventOnClickCompletion clicks here, so with EventOnPress neither handler
                // clicks; both flags are cleared either way.
                if (InteractableOnClick == PhysicalPressEventBehavior.EventOnClickCompletion)
                {
                    routingTarget.TriggerOnClick();
                }
                routingTarget.HasPress = false;
                routingTarget.HasPhysicalTouch = false;
            }
        }


    }
}
