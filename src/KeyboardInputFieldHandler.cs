using System;
using Microsoft.MixedReality.Toolkit.Experimental.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This is a scene singleton that remembers which input field the on-screen keys and the
/// NonNativeKeyboard write into.
/// </summary>
public class KeyboardInputFieldHandler : MonoBehaviour
{
    public static KeyboardInputFieldHandler instance;
    [HideInInspector]
    public MRTKTMPInputField lastInputField;
    [HideInInspector]
    public TMP_InputField tmp_lastInputField;
    
    [SerializeField]
    private TMP_InputField activeInputField;

    private void Awake()
    {
        //Check for another instance of a KeyboardInputFieldHandler, destroying if one is found.
        if (instance != null)
        {
            // Any later duplicate destroys its whole GameObject, so the first instance stays.
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    public void UpdateLastInputField(MRTKTMPInputField inputField)
    {
        // MRTKTMPInputField is stored through the TMP_InputField field, the same one the TMP
        // overload uses.
        activeInputField = inputField;
    }
    
    public void UpdateLastInputField(TMP_InputField inputField)
    {
        activeInputField = inputField;
    }
    
    public void OnClickInputField()
    {
        Debug.Log("[KeyboardInputFieldHandler] Clicked On Input Field");

        // If the selected object matches neither remembered field, the previous activeInputField
        // is kept.
        var current = EventSystem.current.currentSelectedGameObject;

        // Kontrol: Hangi input field seçili ise onu aktifleştir
        if (lastInputField != null && current == lastInputField.gameObject)
        {
            activeInputField = lastInputField;
        }
        else if (tmp_lastInputField != null && current == tmp_lastInputField.gameObject)
        {
            activeInputField = tmp_lastInputField;
        }

        // Aktif input field yoksa çık
        if (activeInputField == null)
        {
            Debug.Log("[KeyboardInputFieldHandler] No Active input field");
            return;
        }

        // Önce mevcut text'i klavyeye gönder
        NonNativeKeyboard.Instance.PresentKeyboard(activeInputField.text);

        // Önceki eventleri temizle ve yenilerini ekle
        CleanupKeyboardEvents();
        NonNativeKeyboard.Instance.OnTextUpdated += OnKeyboardTextUpdated;
        NonNativeKeyboard.Instance.OnTextSubmitted += OnKeyboardTextSubmitted;
        NonNativeKeyboard.Instance.OnClosed += OnKeyboardClosed;

    }

    private void OnKeyboardTextUpdated(string updatedText)
    {
        // Klavyeden gelen son texti input field'a yaz
        if (activeInputField != null)
        {
            activeInputField.text = updatedText;
        }
    }

    private void OnKeyboardTextSubmitted(object sender, System.EventArgs e)
    {
        // Kullanıcı Enter'a basarsa veya Submit ederse şu anki input alanını tekrar güncelle
        if (activeInputField != null)
        {
            // The final text comes from the keyboard's own field rather than the last update.
            activeInputField.text = NonNativeKeyboard.Instance.InputField.text;
        }
        CleanupKeyboardEvents();
    }

    private void OnKeyboardClosed(object sender, System.EventArgs e)
    {
        // Klavye kapandığında da event'leri temizle
        CleanupKeyboardEvents();
    }

    private void CleanupKeyboardEvents()
    {
        NonNativeKeyboard.Instance.OnTextUpdated -= OnKeyboardTextUpdated;
        NonNativeKeyboard.Instance.OnTextSubmitted -= OnKeyboardTextSubmitted;
        NonNativeKeyboard.Instance.OnClosed -= OnKeyboardClosed;
    }
    
    public TMP_InputField GetActiveInputField()
    {
        return activeInputField;
    }
}
