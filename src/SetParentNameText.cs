/*
 * Once at Start, sets this object's TextMeshPro text to the name of its third ancestor. It logs a
 * warning and stops if the component is missing or the hierarchy is shallower.
 */
using UnityEngine;
using TMPro;

public class SetParentNameText : MonoBehaviour
{
    void Start()
    {
        // Bu objede bir TextMeshPro component'ini al
        TextMeshPro textMeshPro = GetComponent<TextMeshPro>();

        if (textMeshPro == null)
        {
            Debug.LogWarning("TextMeshPro componenti bulunamadı.");
            return;
        }

        // 3. parent'ı al
        Transform currentTransform = transform;

        // Three steps climb to parent, grandparent, then great-grandparent; a missing link stops
        // the climb.
        for (int i = 0; i < 3; i++)
        {
            if (currentTransform.parent != null)
            {
                currentTransform = currentTransform.parent;
            }
            else
            {
                Debug.LogWarning("3. parent bulunamadı.");
                return;
            }
        }

        textMeshPro.text = currentTransform.name;
    }
}
