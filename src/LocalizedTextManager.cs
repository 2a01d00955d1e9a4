/*
 * Keeps TextMeshPro texts translated to the language stored in GlobalVariables. Each LocalizedText
 * pairs a text component with serialized per-language entries, which are copied into a runtime
 * dictionary before lookup. A context-menu scan collects texts from active scene objects and from
 * inactive children of chosen roots, filtering out strings that look non-translatable.
 * ApplyLanguage runs on enable and after every scene load, then updates the icon. ToggleLanguage
 * cycles the three codes and writes the choice back to GlobalVariables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class LocalizedTextManager : MonoBehaviour
{
    /// <summary>
    /// Reloaded from GlobalVariables at the start of each ApplyLanguage, so setting this field
    /// directly has no lasting effect.
    /// </summary>
    public string language;

    [Header("Language Icons")]
    [SerializeField] Sprite enSprite;
    [SerializeField] Sprite deSprite;
    [SerializeField] Sprite trSprite;

    [SerializeField] SpriteRenderer languageIcon;
    [SerializeField] TextMeshPro languageText;

    [Serializable]
    public class LanguageEntry
    {
        public string languageCode;
        [TextArea(1, 3)] public string translation;
    }

    [Serializable]
    public class LocalizedText
    {
        public TMP_Text textComponent;
        public string originalText;

        [SerializeField] public List<LanguageEntry> translationEntries = new List<LanguageEntry>();
        /// <summary>
        /// Not persisted by Unity; it is rebuilt from translationEntries by SyncToDictionary, which
        /// ApplyLanguage calls before every lookup.
        /// </summary>
        [NonSerialized] public Dictionary<string, string> translations = new Dictionary<string, string>();

        public void SyncToDictionary()
        {
            translations.Clear();
            foreach (var entry in translationEntries)
            {
                if (!string.IsNullOrEmpty(entry.languageCode))
                {
                    // Indexer assignment lets a later entry with the same code overwrite an
                    // earlier one instead of throwing. Entries with empty codes are dropped.
                    translations[entry.languageCode] = entry.translation;
                }
            }
        }
        public void SyncFromDictionary()
        {
            // Replaces the list wholesale, with entry order following the dictionary's
            // enumeration.
            translationEntries = translations.Select(kvp => new LanguageEntry
            {
                languageCode = kvp.Key,
                translation = kvp.Value
            }).ToList();
        }
    }

    public List<LocalizedText> localizedTexts = new List<LocalizedText>();

    [SerializeField] private List<GameObject> alwaysIncludeObjects = new List<GameObject>(); // Import Manulay TMP_Texts via Editor Panel

    void Start()
    {
        language = GlobalVariables.instance.language;
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        // OnEnable runs before Start, so the language is also read here. GlobalVariables.instance
        // must already exist, because it is dereferenced without a null check.
        language = GlobalVariables.instance.language;
        ApplyLanguage();
    }

    void OnDisable()
    {
        // Unsubscribing stops a disabled or destroyed manager from receiving sceneLoaded
        // callbacks.
        SceneManager.sceneLoaded -= OnSceneLoaded;

    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        language = GlobalVariables.instance.language;
        ApplyLanguage();
    }

    

    [ContextMenu("Find All TMP Texts in Scene")] // Right click the script in Inspector and click this
    public void FindAllTMPs() // Calls FindAllTMPs on script Context Menu
    {
        // Rebuilds the list from scratch, so translations already entered on earlier entries are
        // discarded.
        localizedTexts.Clear();

        // Active TMP 
        var foundTexts = FindObjectsOfType<TMP_Text>(false); // false = only active
        foreach (var tmp in foundTexts)
        {
            if (ShouldSkip(tmp)) continue;

            LocalizedText entry = new LocalizedText { textComponent = tmp, originalText = tmp.text };
            entry.SyncToDictionary();
            localizedTexts.Add(entry);
        }

        // Manualy Imported TMP Texts on Inspector via Editor Panel
        foreach (var obj in alwaysIncludeObjects)
        {
            if (obj == null) continue;

            TMP_Text[] childTexts = obj.GetComponentsInChildren<TMP_Text>(true); // true = include inactive children
            foreach (var tmp in childTexts)
            {
                // ShouldSkip is not applied here, so inactive children are kept; only blank text
                // is filtered.
                if (string.IsNullOrWhiteSpace(tmp.text)) continue;

                // Skips components already added by the active-scene pass, so each text appears
                // once.
                if (!localizedTexts.Any(l => l.textComponent == tmp))
                {
                    LocalizedText entry = new LocalizedText { textComponent = tmp, originalText = tmp.text };
                    entry.SyncToDictionary();
                    localizedTexts.Add(entry);
                }
            }
        }

        Debug.Log($"Found {localizedTexts.Count} TMP texts (active + specified inactive).");
    }

    bool ShouldSkip(TMP_Text tmp)
    {
        if (string.IsNullOrWhiteSpace(tmp.text)) return true;
        if (tmp.text.Contains("*")) return true;
        if (tmp.text.EndsWith("...")) return true;
        if (tmp.text.Contains("@")) return true;
        // Rejects strings made only of punctuation and symbols, such as "-->" or "$%".
        if (Regex.IsMatch(tmp.text, @"^[\p{P}\p{S}]+$")) return true;

        int whitespaceCount = tmp.text.Count(c => char.IsWhiteSpace(c));
        // Example: a 10-character text containing 8 whitespace characters exceeds 10 × 0.7 = 7, so
        // it is skipped.
        if (whitespaceCount > tmp.text.Length * 0.7f) return true;

        if (!tmp.gameObject.activeInHierarchy) return true;

        return false;
    }


    [ContextMenu("Apply Language")] // Right click the script in Inspector and click this
    public void ApplyLanguage()
    {
        if (GlobalVariables.instance != null)
            language = GlobalVariables.instance.language;

        foreach (var entry in localizedTexts)
        {
            if (entry.textComponent == null) continue;

            // Get Code and Switch to selected language
            entry.SyncToDictionary();
            // Texts with no entry for the current code keep whatever they already show.
            if (entry.translations.TryGetValue(language, out string translated))
            {
                entry.textComponent.text = translated;

            }
        }
        UpdateLanguageIcon();
    }
    /* _____________OPTIONAL UNUSED METHODS _____________*/
    [ContextMenu("Export Texts to File")] // Right click the script in Inspector and click this
    public void ExportTextsToFile() // Calls ExportTextsToFile on script Context Menu
    {
        
    }
    [ContextMenu("Import Translations from File")] // Right click the script in Inspector and click this
    public void ImportTranslationsFromFile() // Calls ImportTranslationsFromFile on script Context Menu
    {
            
    }

    // Supported language codes, cycled by ToggleLanguage
    readonly string[] languages = { "en", "de", "tr" };
    int currentLangIndex = 0;

    public void ToggleLanguage()
    {
        Debug.Log("Current language before toggle: " + language);
        Debug.Log($"Current index before toggle: {currentLangIndex}");

        // Example: index 2 wraps to (2 + 1) % 3 = 0. The index starts at 0 regardless of the
        // language loaded, so the first toggle always selects "de".
        currentLangIndex = (currentLangIndex + 1) % languages.Length;
        // Both fields are written so that the following ApplyLanguage, which reloads from
        // GlobalVariables, keeps the new code.
        GlobalVariables.instance.language = language = languages[currentLangIndex];

        Debug.Log($"New index after toggle: {currentLangIndex}");
        Debug.Log("New language after toggle: " + language);

        ApplyLanguage();
        UpdateLanguageIcon();
    }

    void UpdateLanguageIcon()
    {
        // Only the icon is null-checked, so languageText must be assigned whenever languageIcon
        // is.
        if (languageIcon == null) return;

        // Remember to change the provided sprites accordingly if new language is Added
        switch (language)
        {
            case "en":
                languageIcon.sprite = enSprite;
                languageText.text = "English";
                break;
            case "de":
                languageIcon.sprite = deSprite;
                languageText.text = "Deutsch";
                break;
            case "tr":
                languageIcon.sprite = trSprite;
                languageText.text = "Türkçe";
                break;
            default:
                // An unknown code clears the sprite but leaves the label text unchanged.
                languageIcon.sprite = null;
                break;
        }
    }
}
