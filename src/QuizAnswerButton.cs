/*
 * Holds one quiz answer, shows its title on a holographic or Android text, and reports a click to
 * QuizTracker.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class QuizAnswerButton : MonoBehaviour
{
    [HideInInspector] public Answer answer;
    
    public TextMeshPro answerTitle;
    public TextMeshProUGUI answerTitleAndroid;
    public MeshRenderer meshRenderer;
    public Image androidButtonImage;

    public List<Material> holoMaterials;
    public List<Color> answerColors;

    public void LoadAnswer(Answer answer)
    {
        this.answer = answer;

        if(answerTitle != null) answerTitle.text = answer.title;
        if(answerTitleAndroid != null) answerTitleAndroid.text = answer.title;
    }

    public void SelectAnswer(){
        QuizTracker.instance.AnswerQuestion(answer);
    }

    /// <summary>
    /// The same idx picks from both holoMaterials and answerColors, so the two lists must line up.
    /// Which visual changes depends on which title component is assigned.
    /// </summary>
    public void SwapMaterial(int idx){
        if(answerTitleAndroid != null) androidButtonImage.color = answerColors[idx];
        if(answerTitle != null) meshRenderer.sharedMaterial = holoMaterials[idx];
    }
}
