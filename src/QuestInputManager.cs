using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// Binds each configured input action's performed event to UnityEvents, optionally as an on/off
/// toggle.
/// </summary>
public class QuestInputManager : MonoBehaviour
{
    // Inspector'da görünür yapılandırmalar listesi
    [SerializeField]
    [Tooltip("Yönetilecek input yapılandırmaları")]
    private InputConfig[] inputConfigs;

    // Abonelikten çıkabilmek için eklenen handler'lar
    private readonly Dictionary<InputConfig, System.Action<InputAction.CallbackContext>> handlers = new Dictionary<InputConfig, System.Action<InputAction.CallbackContext>>();

    // Serileştirilebilir input yapılandırmaları için sınıf
    [System.Serializable]
    public class InputConfig
    {
        [Tooltip("Hangi OpenXR input aksiyonu kullanılacak (örneğin, A butonu için <XRController>{RightHand}/primaryButton)")]
        public InputActionReference inputAction; // Inspector'dan atanacak input aksiyonu

        [Tooltip("Toggle modu aktif mi?")]
        public bool isToggleMode; // Toggle modunu etkinleştirmek için

        [Tooltip("Input tetiklendiğinde çalışacak fonksiyonlar (toggle kapalıyken veya açık durumdayken)")]
        public UnityEvent onInputTriggered; // Input tetiklendiğinde çalışacak fonksiyon

        [Tooltip("Toggle mod açıkken, ikinci tetiklemede çalışacak fonksiyonlar")]
        public UnityEvent onInputToggledOff; // Toggle aç-kapa ikinci tetiklemede çalışacak fonksiyon

        /// <summary>
        /// The toggle state lives per config, so each action toggles on its own. It is not reset on
        /// disable, so it survives re-enabling.
        /// </summary>
        [HideInInspector]
        public bool isToggled = false; // Toggle durumunu takip etmek için
    }

    private void OnEnable()
    {
        // Her input yapılandırması için input aksiyonlarına abone ol
        foreach (var config in inputConfigs)
        {
            if (config.inputAction != null && config.inputAction.action != null)
            {
                // Performed olayına abone ol
                System.Action<InputAction.CallbackContext> handler = ctx => HandleInput(config);
                // The indexer overwrites any earlier handler for this config instead of throwing
                // on a duplicate key.
                handlers[config] = handler;
                config.inputAction.action.performed += handler;
                config.inputAction.action.Enable(); // Input aksiyonunu etkinleştir
            }
            else
            {
                Debug.LogWarning($"InputConfig için geçersiz InputActionReference: {config}");
            }
        }
    }

    private void OnDisable()
    {
        // Aboneliği iptal et ve input aksiyonlarını devre dışı bırak
        foreach (var config in inputConfigs)
        {
            if (config.inputAction != null && config.inputAction.action != null)
            {
                System.Action<InputAction.CallbackContext> handler;
                if (handlers.TryGetValue(config, out handler))
                {
                    config.inputAction.action.performed -= handler;
                    handlers.Remove(config);
                }
                // Disable runs even when no handler was found, so an action shared with other
                // scripts is turned off for them too.
                config.inputAction.action.Disable();
            }
        }
    }

    private void HandleInput(InputConfig config)
    {
        if (config.isToggleMode)
        {
            // Toggle modu aktifse durumu değiştir
            config.isToggled = !config.isToggled;

            if (config.isToggled)
            {
                config.onInputTriggered?.Invoke(); // Toggle açık, tetikle
            }
            else
            {
                config.onInputToggledOff?.Invoke(); // Toggle kapalı, farklı tetik
            }
        }
        else
        {
            // Toggle modu kapalıysa normal tetikleme
            config.onInputTriggered?.Invoke();
        }
    }
}
