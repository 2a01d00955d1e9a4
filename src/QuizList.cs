/*
 * Singleton that shows one list button per quiz in QuizManager, using the Android button set when
 * GlobalVariables reports Android.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuizList : MonoBehaviour
{
    public static QuizList instance;
    public List<QuizListButton> quizListButtons;
    public List<QuizListButton> quizListButtonsAndroid;
    
    void Awake(){
        instance = this;
        
        // Only the holographic buttons are hidden at startup; the Android set keeps its scene
        // state until UpdateQuizList runs.
        foreach(var item in quizListButtons)
        {
            item.gameObject.SetActive(false);
        }
    }

    public void UpdateQuizList(){

        var currentList = quizListButtons;

        if(GlobalVariables.instance != null && GlobalVariables.instance.isAndroid)
        {
            currentList = quizListButtonsAndroid;
        }
        for(int i = 0; i < currentList.Count; i++)
        {
            var item = currentList[i];

            Debug.LogError("Quiz Active: "+(i < QuizManager.instance.quizzes.Count).ToString());
            // Buttons beyond the quiz count are hidden, and quizzes beyond the button count get no
            // button.
            item.gameObject.SetActive(i < QuizManager.instance.quizzes.Count);
            
            if(i < QuizManager.instance.quizzes.Count && QuizManager.instance.quizzes[i] != null)
            {
                item.quizIdx = i;
                // The holographic label takes priority, and the Android label is filled only when
                // no holographic one is set.
                if(item.quizName != null) item.quizName.text = QuizManager.instance.quizzes[i].title;
                else if(item.quizNameAndroid != null) item.quizNameAndroid.text = QuizManager.instance.quizzes[i].title;
            }
        }   

    }
}
