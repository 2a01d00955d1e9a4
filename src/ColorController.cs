/*
 * Lets UI sliders recolor individual material slots on a character's renderers.
 * RefreshMaterialList collects every material slot under the active direct children of
 * parentObjects into availableMaterials and a dropdown. The dropdown picks currentMaterialIndex,
 * and slider changes write an RGB color into that slot. The first edit to a slot replaces it with
 * a new Material copied from the original and remembers it in modifiedMaterials under a name_index
 * key, so later refreshes put the edited instance back. Start must cache the untouched materials
 * before the first refresh, since resets and new copies are built from that cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ColorController : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private Slider redSlider;
    [SerializeField] private Slider greenSlider;
    [SerializeField] private Slider blueSlider;
    /// <summary>
    /// Lists the display names of availableMaterials in the same order, so a dropdown value doubles
    /// as an index into that list.
    /// </summary>
    [SerializeField] private Dropdown changeDropdown;
    
    [Header("Character References")]
	[SerializeField] private CharacterCostume characterCostume;
    /// <summary>
    /// Each entry's direct children are treated as swappable parts. Only the ones with activeSelf
    /// set are scanned on refresh, while the original-material cache takes every renderer beneath,
    /// active or not.
    /// </summary>
    [SerializeField] private GameObject[] parentObjects;
    
    [Header("Performance")]
    [SerializeField] private bool useLazyUpdate = true;
    /// <summary>
    /// Seconds OnCostumeChanged waits before refreshing when useLazyUpdate is on; a call arriving
    /// inside that window restarts the wait.
    /// </summary>
    [SerializeField] private float updateDelay = 0.1f;
    
    [Header("Debug")]
    [SerializeField] private bool showDebugInfo = false;
    
    // Store materials properly
    private List<MaterialInfo> availableMaterials = new List<MaterialInfo>();
    /// <summary>
    /// Index into availableMaterials and the dropdown. It is not cleared when the list empties, so
    /// every reader checks it against the list count first.
    /// </summary>
    private int currentMaterialIndex = 0;
    
    // Store original materials for reset
    private Dictionary<string, Material> modifiedMaterials = new Dictionary<string, Material>();
    /// <summary>
    /// Maps each renderer's GameObject to its sharedMaterials array as captured once in Start. The
    /// arrays are shallow copies, so later slot swaps on a renderer leave them intact.
    /// </summary>
    private Dictionary<GameObject, Material[]> originalMaterialsCache = new Dictionary<GameObject, Material[]>();
    
    // Lazy update flags
    private bool needsRefresh = false;
    /// <summary>
    /// Handle of the pending DelayedRefresh, kept so a newer costume change or OnDestroy can stop
    /// it.
    /// </summary>
    private Coroutine refreshCoroutine;

    /// <summary>
    /// The order matters: the refresh asks GetOriginalMaterial for each slot, which reads the
    /// cache, so caching first makes every slot's original the material it had at startup.
    /// </summary>
    private void Start()
    {
        SetupUI();
        CacheOriginalMaterials();
        RefreshMaterialList();
    }

    private void CacheOriginalMaterials()
    {
        foreach (var parent in parentObjects)
        {
            if (parent == null) continue;
            
            // Passing true includes inactive renderers, so parts hidden at startup still have
            // originals recorded for later resets.
            var renderers = parent.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                if (renderer != null && renderer.sharedMaterials != null)
                {
                    // Keyed by the renderer's GameObject, which is how GetOriginalMaterial and
                    // ResetAllMaterials look entries up.
                    originalMaterialsCache[renderer.gameObject] = 
                        renderer.sharedMaterials.Clone() as Material[];
                }
            }
        }
    }

    private void SetupUI()
    {
        if (redSlider != null)
            redSlider.onValueChanged.AddListener(OnColorChanged);
        if (greenSlider != null)
            greenSlider.onValueChanged.AddListener(OnColorChanged);
        if (blueSlider != null)
            blueSlider.onValueChanged.AddListener(OnColorChanged);
        if (changeDropdown != null)
            changeDropdown.onValueChanged.AddListener(OnDropdownChanged);
    }

    // Public method to manually refresh
    public void RefreshMaterialList()
    {
        // Rebuilds the list from scratch. A slot's display name joins parent, object and slot; for
        // example, parent Body, object Shirt and slot 1 give "Body/Shirt - Mat 1", and its key in
        // modifiedMaterials is "Shirt_1".
        availableMaterials.Clear();
        
        // Keep track of modified materials
        var previousModified = new Dictionary<string, Material>(modifiedMaterials);
        
        foreach (var parent in parentObjects)
        {
            if (parent == null) continue;
            
            // Check each child object
            foreach (Transform child in parent.transform)
            {
                // Only the direct children of each parent are tested, and an inactive one is
                // skipped with everything below it; inside an active child, false excludes
                // renderers on inactive descendants.
                if (!child.gameObject.activeSelf) continue;
                
                // Get renderers only from this child
                var renderers = child.GetComponentsInChildren<Renderer>(false);
                foreach (var renderer in renderers)
                {
                    if (renderer == null || renderer.materials == null) continue;
                    
                    // Add each material
                    for (int i = 0; i < renderer.materials.Length; i++)
                    {
                        var mat = renderer.materials[i];
                        if (mat == null) continue;
                        
                        // The original comes from the startup cache, so it stays the unedited
                        // material even when the slot currently holds an edited copy.
                        var info = new MaterialInfo
                        {
                            gameObject = renderer.gameObject,
                            renderer = renderer,
                            materialIndex = i,
                            displayName = $"{parent.name}/{renderer.gameObject.name} - Mat {i}",
                            originalMaterial = GetOriginalMaterial(renderer.gameObject, i),
                            currentMaterial = mat
                        };
                        
                        availableMaterials.Add(info);
                        
                        // Restore modified material if it exists
                        string key = $"{renderer.gameObject.name}_{i}";
                        // Keys use only the object name and slot. A slot whose object was switched
                        // away and back gets its edited copy again, and objects sharing a name and
                        // slot share one entry.
                        if (previousModified.ContainsKey(key))
                        {
                            // The whole array is read, changed and assigned back, because changing
                            // an element of the returned array alone does not update the renderer.
                            var materials = renderer.materials;
                            materials[i] = previousModified[key];
                            renderer.materials = materials;
                            info.currentMaterial = previousModified[key];
                        }
                    }
                }
            }
        }
        
        // Filling the dropdown also pushes the selected slot's color into the sliders.
        UpdateDropdown();
        // Cleared so a DelayedRefresh still waiting finds nothing to do.
        needsRefresh = false;
        
        if (showDebugInfo)
        {
            Debug.Log($"Found {availableMaterials.Count} materials on active objects");
        }
    }

    /// <summary>
    /// Prefers the startup cache. For renderers not cached, such as objects added after Start, it
    /// falls back to the slot's current shared material, which may already be an edited one.
    /// Returns null when the index is past the array it checks.
    /// </summary>
    private Material GetOriginalMaterial(GameObject obj, int index)
    {
        if (originalMaterialsCache.ContainsKey(obj) && index < originalMaterialsCache[obj].Length)
        {
            return originalMaterialsCache[obj][index];
        }
        
        var renderer = obj.GetComponent<Renderer>();
        if (renderer != null && index < renderer.sharedMaterials.Length)
        {
            return renderer.sharedMaterials[index];
        }
        
        return null;
    }

    /// <summary>
    /// Rebuilds options from availableMaterials and keeps the same index when it still fits; for
    /// example, index 4 with 3 options falls back to 0. Assigning a different value raises
    /// onValueChanged, which runs OnDropdownChanged.
    /// </summary>
    private void UpdateDropdown()
    {
        if (changeDropdown == null) return;
        
        var options = availableMaterials.Select(m => m.displayName).ToList();
        int previousIndex = currentMaterialIndex;
        
        changeDropdown.ClearOptions();
        
        if (options.Count > 0)
        {
            changeDropdown.AddOptions(options);
            
            // Restore previous selection if valid
            if (previousIndex < options.Count)
            {
                changeDropdown.value = previousIndex;
            }
            else
            {
                // If the list shrank below the old selection, the selection falls back to the
                // first entry. ClearOptions has set the value to 0 without a callback, so the
                // index is set here.
                changeDropdown.value = 0;
                currentMaterialIndex = 0;
            }
            
            UpdateSlidersFromCurrentMaterial();
        }
        else
        {
            // The placeholder has no matching MaterialInfo, and the sliders keep their last
            // values.
            changeDropdown.AddOptions(new List<string> { "No materials found" });
        }
    }

    /// <summary>
    /// Only moves the selection: the sliders then show the chosen slot's color without changing the
    /// material.
    /// </summary>
    private void OnDropdownChanged(int index)
    {
        currentMaterialIndex = index;
        UpdateSlidersFromCurrentMaterial();
    }

    /// <summary>
    /// Reads through GetMaterialColor, so it shows the same property that SetMaterialColor writes.
    /// </summary>
    private void UpdateSlidersFromCurrentMaterial()
    {
        if (currentMaterialIndex >= availableMaterials.Count) return;
        
        var info = availableMaterials[currentMaterialIndex];
        if (info.currentMaterial == null) return;
        
        Color color = GetMaterialColor(info.currentMaterial);
        
        // Temporarily disable listeners
        redSlider.onValueChanged.RemoveListener(OnColorChanged);
        greenSlider.onValueChanged.RemoveListener(OnColorChanged);
        blueSlider.onValueChanged.RemoveListener(OnColorChanged);
        
        // Setting a slider's value raises onValueChanged, so without the removal above these three
        // assignments would copy and recolor the newly selected slot.
        redSlider.value = color.r;
        greenSlider.value = color.g;
        blueSlider.value = color.b;
        
        // Re-enable listeners
        redSlider.onValueChanged.AddListener(OnColorChanged);
        greenSlider.onValueChanged.AddListener(OnColorChanged);
        blueSlider.onValueChanged.AddListener(OnColorChanged);
    }

    /// <summary>
    /// Checks _BaseColor first, then _Color, then the material's main color, so a shader with both
    /// is read through _BaseColor.
    /// </summary>
    private Color GetMaterialColor(Material mat)
    {
        if (mat.HasProperty("_BaseColor"))
            return mat.GetColor("_BaseColor");
        if (mat.HasProperty("_Color"))
            return mat.GetColor("_Color");
        return mat.color;
    }

    /// <summary>
    /// Uses the same order as GetMaterialColor, so a value written here reads back through it.
    /// </summary>
    private void SetMaterialColor(Material mat, Color color)
    {
        if (mat.HasProperty("_BaseColor"))
            mat.SetColor("_BaseColor", color);
        else if (mat.HasProperty("_Color"))
            mat.SetColor("_Color", color);
        else
            mat.color = color;
    }

    /// <summary>
    /// The argument is ignored: the color is always built from all three sliders, with alpha 1.
    /// </summary>
    private void OnColorChanged(float value)
    {
        if (currentMaterialIndex >= availableMaterials.Count) return;
        
        var info = availableMaterials[currentMaterialIndex];
        Color newColor = new Color(redSlider.value, greenSlider.value, blueSlider.value);
        
        // Create instance if needed
        string key = $"{info.gameObject.name}_{info.materialIndex}";
        // Only the first edit of a slot copies its original into a new Material and puts it on the
        // renderer. Later edits find the key and recolor that same copy through
        // info.currentMaterial.
        if (!modifiedMaterials.ContainsKey(key))
        {
            // Create new material instance
            Material newMat = new Material(info.originalMaterial);
            modifiedMaterials[key] = newMat;
            
            // Apply to renderer
            var materials = info.renderer.materials;
            materials[info.materialIndex] = newMat;
            info.renderer.materials = materials;
            
            info.currentMaterial = newMat;
        }
        
        SetMaterialColor(info.currentMaterial, newColor);
    }

    /// <summary>
    /// Reads the button the EventSystem has selected and copies its normal color into the sliders.
    /// Each assignment raises OnColorChanged, so the material may pass through mixed colors before
    /// it ends at the button's RGB, and the button's alpha is dropped.
    /// </summary>
    public void ButtonColor()
    {
        // Get the button that was clicked
        var clickedButton = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        if (clickedButton != null)
        {
            var button = clickedButton.GetComponent<Button>();
            if (button != null)
            {
                Color color = button.colors.normalColor;
                redSlider.value = color.r;
                greenSlider.value = color.g;
                blueSlider.value = color.b;
            }
        }
    }

    // Public methods for additional functionality
    public void ResetAllMaterials()
    {
        // Each cached array is cloned again before assigning, so the cache never shares an array
        // with a renderer. Entries whose objects were destroyed are skipped.
        foreach (var kvp in originalMaterialsCache)
        {
            if (kvp.Key != null)
            {
                var renderer = kvp.Key.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.materials = kvp.Value.Clone() as Material[];
                }
            }
        }
        
        // Edited copies are dropped before the refresh; otherwise RefreshMaterialList would put
        // them straight back.
        modifiedMaterials.Clear();
        RefreshMaterialList();
        
        if (showDebugInfo)
        {
            Debug.Log("All materials reset to original");
        }
    }

    /// <summary>
    /// Puts the cached original back into the selected slot and forgets its edited copy, so the
    /// next slider change makes a fresh copy. Without an original the slot is left alone, but the
    /// sliders are still re-read.
    /// </summary>
    public void ResetCurrentMaterial()
    {
        if (currentMaterialIndex >= availableMaterials.Count) return;
        
        var info = availableMaterials[currentMaterialIndex];
        if (info.renderer != null && info.originalMaterial != null)
        {
            var materials = info.renderer.materials;
            materials[info.materialIndex] = info.originalMaterial;
            info.renderer.materials = materials;
            
            // Remove from modified
            string key = $"{info.gameObject.name}_{info.materialIndex}";
            modifiedMaterials.Remove(key);
            
            // Update current material reference
            info.currentMaterial = info.originalMaterial;
        }
        
        UpdateSlidersFromCurrentMaterial();
    }

    // Called when costume changes - uses lazy update
    public void OnCostumeChanged()
    {
        // This is a debounce: with updateDelay 0.1, calls at 0 s and 0.05 s give one refresh at
        // about 0.15 s, because the second call stops the first wait.
        if (useLazyUpdate)
        {
            needsRefresh = true;
            
            // Cancel any pending refresh
            if (refreshCoroutine != null)
            {
                StopCoroutine(refreshCoroutine);
            }
            
            // Start new refresh after delay
            refreshCoroutine = StartCoroutine(DelayedRefresh());
        }
        else
        {
            RefreshMaterialList();
        }
    }

    private IEnumerator DelayedRefresh()
    {
        yield return new WaitForSeconds(updateDelay);
        
        // A direct RefreshMaterialList during the wait clears needsRefresh, so this one is
        // skipped.
        if (needsRefresh)
        {
            RefreshMaterialList();
        }
    }

    // Get material data for saving
    public Dictionary<string, MaterialSaveData> GetMaterialSaveData()
    {
        // Builds one entry per listed slot under the same name_index key used for edited copies;
        // slots sharing a key leave only the last one.
        var saveData = new Dictionary<string, MaterialSaveData>();
        
        foreach (var info in availableMaterials)
        {
            string key = $"{info.gameObject.name}_{info.materialIndex}";
            
            var data = new MaterialSaveData
            {
                objectName = info.gameObject.name,
                materialIndex = info.materialIndex,
                color = GetMaterialColor(info.currentMaterial),
                shaderName = info.currentMaterial.shader.name
            };
            
            // Try to get texture name/path
            if (info.currentMaterial.HasProperty("_BaseMap"))
            {
                // A material with a _BaseMap property never falls back to _MainTex, even when
                // _BaseMap is empty; textureName then stays null.
                var texture = info.currentMaterial.GetTexture("_BaseMap");
                if (texture != null)
                {
                    data.textureName = texture.name;
                }
            }
            else if (info.currentMaterial.HasProperty("_MainTex"))
            {
                var texture = info.currentMaterial.GetTexture("_MainTex");
                if (texture != null)
                {
                    data.textureName = texture.name;
                }
            }
            
            saveData[key] = data;
        }
        
        return saveData;
    }

    /// <summary>
    /// Stops a refresh still waiting when this component goes away.
    /// </summary>
    private void OnDestroy()
    {
        if (refreshCoroutine != null)
        {
            StopCoroutine(refreshCoroutine);
        }
    }

    /// <summary>
    /// One material slot on one renderer, as listed in the dropdown.
    /// </summary>
    [System.Serializable]
    public class MaterialInfo
    {
        public GameObject gameObject;
        public Renderer renderer;
        /// <summary>
        /// Index into the renderer's materials array; edits and resets write back to this slot.
        /// </summary>
        public int materialIndex;
        public string displayName;
        /// <summary>
        /// The slot's material at startup: the template copied on first edit and what
        /// ResetCurrentMaterial restores.
        /// </summary>
        public Material originalMaterial;
        /// <summary>
        /// The material the sliders read and recolor; after the first edit it is the copy kept in
        /// modifiedMaterials.
        /// </summary>
        public Material currentMaterial;
    }

    /// <summary>
    /// Plain record returned by GetMaterialSaveData; CustomeSaver copies its fields into its own
    /// MaterialData.
    /// </summary>
    [System.Serializable]
    public class MaterialSaveData
    {
        public string objectName;
        public int materialIndex;
        public Color color;
        public string shaderName;
        public string textureName;
    }
}
