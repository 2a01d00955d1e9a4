/*
 * Numbered question marker whose label shows questionNumber and whose mesh can take any
 * holoMaterials entry by index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class QuizQuestionStateItem : MonoBehaviour
{
    public TextMeshPro questionNumberText;
    public int questionNumber;
	
	[Header("Holo")]
	public MeshRenderer meshRenderer;
	public List<Material> holoMaterials;
	
    private void OnValidate()
    {
        questionNumberText.text = questionNumber.ToString();
    }

    public void SwapMaterial(int idx)
    {
		meshRenderer.sharedMaterial = holoMaterials[idx];
    }
}
