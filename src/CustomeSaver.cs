/*
 * Saving records, for each parent, the name of its first active child, then color and shader name
 * for material slots. These come first from renderers under those children and then from
 * ColorController, whose entries replace any with the same name_index key. The dictionaries are
 * flattened into parallel lists before JsonUtility writes them, and rebuilt from the lists after
 * reading. Loading switches each parent's children so only the saved one is active. A coroutine
 * then waits half a second, rebuilds each saved slot as a new material with the saved shader and
 * color a few per frame, and finally asks ColorController to refresh its list.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Saves which child is active under each parent, along with material colors and shader names, to a
/// JSON file under Application.persistentDataPath, and loads them back.
/// </summary>
public class CustomeSaver : MonoBehaviour
{
    [Header("Parent GameObjects")]
    [SerializeField] private GameObject[] parentObjects;
    
    [Header("Save Settings")]
    [SerializeField] private string folderPath = "SavedStates";
    /// <summary>
    /// When true, saving walks every active renderer under each recorded child, not only the slots
    /// ColorController lists.
    /// </summary>
    [SerializeField] private bool autoDetectMaterials = true;
    
    [Header("References")]
    [SerializeField] private ColorController colorController;

    [System.Serializable]
    public class MaterialData
    {
        public string objectName;
        public int materialIndex;
        public Color color;
        public string shaderName;
        public string baseMapPath;
        public string baseMapName;
    }
    
    /// <summary>
    /// The dictionaries are the working form and the lists the stored form, since JsonUtility does
    /// not serialize Dictionary. The class does not implement ISerializationCallbackReceiver, so
    /// nothing calls the two conversion methods on its own; the saver calls them around ToJson and
    /// FromJson.
    /// </summary>
    [System.Serializable]
    public class CharacterSaveData
    {
        // Unity can serialize Lists of serializable types
        public List<string> childKeys = new List<string>();
        public List<string> childValues = new List<string>();
        
        // This won't be serialized by Unity but converted manually
        [System.NonSerialized]
        public Dictionary<string, string> activeChildren = new Dictionary<string, string>();
        
        public List<string> materialKeys = new List<string>();
        public List<MaterialData> materialValues = new List<MaterialData>();
        
        [System.NonSerialized]
        public Dictionary<string, MaterialData> materialData = new Dictionary<string, MaterialData>();
        
        // Call this before serialization
        public void OnBeforeSerialize()
        {
            // Cleared first so a second call does not append the same entries again. Keys and
            // values are added in one pass, so index i of each list belongs together.
            childKeys.Clear();
            childValues.Clear();
            
            foreach (var kvp in activeChildren)
            {
                childKeys.Add(kvp.Key);
                childValues.Add(kvp.Value);
            }
            
            materialKeys.Clear();
            materialValues.Clear();
            
            foreach (var kvp in materialData)
            {
                materialKeys.Add(kvp.Key);
                materialValues.Add(kvp.Value);
            }
        }
        
        // Call this after deserialization
        public void OnAfterDeserialize()
        {
            activeChildren = new Dictionary<string, string>();
            // Only pairs present in both lists are read; for example, 3 keys and 2 values give 2
            // entries. A repeated key keeps its last value.
            for (int i = 0; i < Mathf.Min(childKeys.Count, childValues.Count); i++)
            {
                activeChildren[childKeys[i]] = childValues[i];
            }
            
            materialData = new Dictionary<string, MaterialData>();
            for (int i = 0; i < Mathf.Min(materialKeys.Count, materialValues.Count); i++)
            {
                materialData[materialKeys[i]] = materialValues[i];
            }
        }
    }

    /// <summary>
    /// Under Application.persistentDataPath, since Application.dataPath is read-only on many player
    /// platforms.
    /// </summary>
    private string SaveFilePath => Path.Combine(Application.persistentDataPath, folderPath, "saved_character.json");

    /// <summary>
    /// Also callable from the component's context menu in the Inspector.
    /// </summary>
    [ContextMenu("Save Character State")]
    public void SaveActiveChildrenByParentName()
    {
        // Nothing is written, not even the folder, when no parents are set.
        if (parentObjects == null || parentObjects.Length == 0)
        {
            Debug.LogError("Parent objects not assigned!");
            return;
        }

        string directoryPath = Path.Combine(Application.persistentDataPath, folderPath);
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        CharacterSaveData saveData = new CharacterSaveData();

        // Save active child objects
        foreach (GameObject parent in parentObjects)
        {
            if (parent == null) continue;

            foreach (Transform child in parent.transform)
            {
                // Only the first active child of each parent is recorded, and only its materials
                // are auto-detected; the break skips any later active siblings.
                if (child.gameObject.activeSelf)
                {
                    // Keyed by the parent's name, so loading matches parents by name, and parents
                    // sharing a name overwrite each other.
                    saveData.activeChildren[parent.name] = child.gameObject.name;
                    
                    // Save ALL materials on this object if auto-detect is on
                    if (autoDetectMaterials)
                    {
                        SaveAllMaterialsFromObject(child.gameObject, saveData);
                    }
                    break;
                }
            }
        }

        // Save material data from ColorController if available
        if (colorController != null)
        {
            // Written after the auto-detected entries, so a slot listed here replaces the
            // auto-detected entry with the same key.
            var materialSaveData = colorController.GetMaterialSaveData();
            
            foreach (var kvp in materialSaveData)
            {
                MaterialData matData = new MaterialData
                {
                    objectName = kvp.Value.objectName,
                    materialIndex = kvp.Value.materialIndex,
                    color = kvp.Value.color,
                    shaderName = kvp.Value.shaderName
                };
                
                // Find the actual renderer to get texture path
                GameObject obj = FindObjectByName(kvp.Value.objectName);
                if (obj != null)
                {
                    Renderer renderer = obj.GetComponent<Renderer>();
                    if (renderer != null && kvp.Value.materialIndex < renderer.sharedMaterials.Length)
                    {
                        Material mat = renderer.sharedMaterials[kvp.Value.materialIndex];
                        if (mat != null)
                        {
                            Texture texture = GetMaterialTexture(mat);
                            if (texture != null)
                            {
                                matData.baseMapName = texture.name;
                                // Can't save actual texture path in build, but can save name for reference
                            }
                        }
                    }
                }
                
                saveData.materialData[kvp.Key] = matData;
            }
        }

        // Must run right before ToJson: the lists are all JsonUtility writes, and without this
        // call they stay empty.
        saveData.OnBeforeSerialize();
        
        string json = JsonUtility.ToJson(saveData, true);
        File.WriteAllText(SaveFilePath, json);

        Debug.Log($"Character saved! Active objects: {saveData.activeChildren.Count}, Materials: {saveData.materialData.Count}");
    }

    /// <summary>
    /// Adds one entry per non-null slot on each active renderer at or below obj, keyed name_index;
    /// for example, object Shirt slot 0 gives "Shirt_0". The same key from another renderer
    /// overwrites it.
    /// </summary>
    private void SaveAllMaterialsFromObject(GameObject obj, CharacterSaveData saveData)
    {
        // Get all renderers on this object and its children
        var renderers = obj.GetComponentsInChildren<Renderer>(false);
        
        foreach (var renderer in renderers)
        {
            if (renderer == null || renderer.materials == null) continue;
            
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                Material mat = renderer.materials[i];
                if (mat == null) continue;
                
                string key = $"{renderer.gameObject.name}_{i}";
                
                MaterialData matData = new MaterialData
                {
                    objectName = renderer.gameObject.name,
                    materialIndex = i,
                    color = GetMaterialColor(mat),
                    shaderName = mat.shader.name
                };
                
                Texture texture = GetMaterialTexture(mat);
                if (texture != null)
                {
                    matData.baseMapName = texture.name;
                }
                
                saveData.materialData[key] = matData;
            }
        }
    }

    [ContextMenu("Load Character State")]
    public void LoadAndActivateSavedObjects()
    {
        // Loading without a save logs an error and changes nothing.
        if (!File.Exists(SaveFilePath))
        {
            Debug.LogError("Save file not found: " + SaveFilePath);
            return;
        }

        string json = File.ReadAllText(SaveFilePath);
        CharacterSaveData saveData = JsonUtility.FromJson<CharacterSaveData>(json);
        
        // A null result stops the load before any object is switched.
        if (saveData == null)
        {
            Debug.LogError("Failed to load save data!");
            return;
        }
        
        // Convert serialized data back to dictionaries
        saveData.OnAfterDeserialize();

        // Restore active children first
        foreach (GameObject parent in parentObjects)
        {
            if (parent == null) continue;

            // Parents with no saved entry keep their current children.
            if (saveData.activeChildren.ContainsKey(parent.name))
            {
                string childName = saveData.activeChildren[parent.name];
                
                foreach (Transform child in parent.transform)
                {
                    // Every child is set, so only children with the saved name stay active; if
                    // none matches, all children of that parent end up inactive.
                    bool shouldBeActive = child.name == childName;
                    child.gameObject.SetActive(shouldBeActive);
                }
            }
        }

        // Wait for objects to activate, then restore materials
        StartCoroutine(LoadMaterialsAfterDelay(saveData));
    }

    /// <summary>
    /// After a fixed 0.5 s wait it applies five slots per frame. For example, 12 slots run 5,
    /// yield, 5, yield, then the last 2 and the refresh in the third frame.
    /// </summary>
    private System.Collections.IEnumerator LoadMaterialsAfterDelay(CharacterSaveData saveData)
    {
        // Wait for objects to fully activate
        yield return new WaitForSeconds(0.5f);
        
        // Process materials in batches to avoid lag
        int batchSize = 5;
        int materialCount = 0;
        
        foreach (var kvp in saveData.materialData)
        {
            LoadMaterialData(kvp.Value);
            
            materialCount++;
            if (materialCount % batchSize == 0)
            {
                yield return null; // Prevent lag spike
            }
        }
        
        // Trigger ColorController refresh
        if (colorController != null)
        {
            // ColorController rebuilds its list from the renderers now holding the loaded
            // materials. For any key it already holds an edited copy for, its refresh puts that
            // copy back over the loaded one.
            colorController.RefreshMaterialList();
        }
        
        Debug.Log($"Character loaded! Objects: {saveData.activeChildren.Count}, Materials: {saveData.materialData.Count}");
    }

    /// <summary>
    /// Replaces the slot with a new Material built from the shader alone and given only the saved
    /// color; other properties keep the shader's defaults. Missing objects and slot indexes past
    /// the renderer's array are skipped without a message.
    /// </summary>
    private void LoadMaterialData(MaterialData matData)
    {
        GameObject obj = FindObjectByName(matData.objectName);
        if (obj == null)
        {
            return;
        }
        
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer == null || matData.materialIndex >= renderer.materials.Length)
        {
            return;
        }

        // Get current materials
        Material[] materials = renderer.materials;
        
        // Find the correct shader
        Shader targetShader = Shader.Find(matData.shaderName);
        // Falls back to the URP Lit shader, then the built-in Standard shader, when Shader.Find
        // cannot find the saved name.
        if (targetShader == null)
        {
            targetShader = Shader.Find("Universal Render Pipeline/Lit");
            if (targetShader == null)
            {
                targetShader = Shader.Find("Standard");
            }
        }
        
        // Create new material instance with correct shader
        Material newMat = new Material(targetShader);
        
        // Apply saved properties
        SetMaterialColor(newMat, matData.color);
        
        // Apply to renderer
        materials[matData.materialIndex] = newMat;
        // The array is assigned back because writing an element of the returned array alone leaves
        // the renderer unchanged.
        renderer.materials = materials;
    }

    /// <summary>
    /// Searches each parent, itself included, and all its descendants in parent order. Inactive
    /// objects are visited, but only one with activeSelf set is returned, so the first active match
    /// wins and null means none.
    /// </summary>
    private GameObject FindObjectByName(string name)
    {
        foreach (var parent in parentObjects)
        {
            if (parent == null) continue;
            
            var children = parent.GetComponentsInChildren<Transform>(true);
            foreach (var child in children)
            {
                if (child.gameObject.name == name && child.gameObject.activeSelf)
                {
                    return child.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same property order as ColorController: _BaseColor, then _Color, then the main color.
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
    /// Writes the first of those properties the shader has, so a saved color lands where
    /// GetMaterialColor would read it.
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
    /// _BaseMap is preferred over _MainTex; a shader with neither gives null, leaving baseMapName
    /// unset.
    /// </summary>
    private Texture GetMaterialTexture(Material mat)
    {
        if (mat.HasProperty("_BaseMap"))
            return mat.GetTexture("_BaseMap");
        if (mat.HasProperty("_MainTex"))
            return mat.GetTexture("_MainTex");
        return null;
    }

    private void SetMaterialTexture(Material mat, Texture tex)
    {
        if (mat.HasProperty("_BaseMap"))
            mat.SetTexture("_BaseMap", tex);
        else if (mat.HasProperty("_MainTex"))
            mat.SetTexture("_MainTex", tex);
    }
    
    /// <summary>
    /// Context-menu action; does nothing when no save exists.
    /// </summary>
    [ContextMenu("Delete Save File")]
    private void DeleteSaveFile()
    {
        if (File.Exists(SaveFilePath))
        {
            File.Delete(SaveFilePath);
            Debug.Log("Save file deleted.");
        }
    }
}
