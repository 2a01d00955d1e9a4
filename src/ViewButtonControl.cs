/*
 * Shows one model at a time from a list; NextModel and PreviousModel hide every model, then move
 * the index in either direction, wrapping around at both ends.
 */
using UnityEngine;

public class ViewButtonControl : MonoBehaviour
{

    public GameObject[] Models;

    /// <summary>
    /// Index of the visible model; it always stays between 0 and Models.Length - 1 after each step.
    /// </summary>
    private int ModelIndex = 0;

    // Start is called before the first frame update
    void Start()
    {
        // Only the first model is switched on here; the others keep whatever active state they had
        // in the scene until the first step hides them all.
        Models[0].SetActive(true);
    }

    public void NextModel()
    {
        foreach (var model in Models)
        {
            model.SetActive(false);
        }

        ModelIndex++;

        if(ModelIndex < Models.Length)
        {
            Models[ModelIndex].SetActive(true);
        }
        else
        {
            // Going past the end wraps to the start: with 3 models, index 2 becomes 3 and then
            // resets to 0.
            ModelIndex = 0;
            Models[ModelIndex].SetActive(true);
        }
    }
    public void PreviousModel()
    {
        foreach (var model in Models)
        {
            model.SetActive(false);
        }

        ModelIndex--;

        if (ModelIndex >= 0)
        {
            Models[ModelIndex].SetActive(true);
        }
        else
        {
            // Going before the start wraps to the end: with 3 models, index 0 becomes -1 and then
            // becomes 2.
            ModelIndex = Models.Length - 1;
            Models[ModelIndex].SetActive(true);
        }
    }
}
