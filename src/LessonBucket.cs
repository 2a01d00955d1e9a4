using System.Collections.Generic;
using UnityEngine;

public class LessonBucket : MonoBehaviour
{
    public List<Lesson> lessons = new List<Lesson>();
    public static LessonBucket instance;
    [HideInInspector] public string currentLessonID;
    // Start is called before the first frame update

    void Start()
    {
        // Assigned in Start rather than Awake, so other Awake methods cannot rely on it. A later
        // instance destroys itself.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
    public void SaveLessons(Lesson[] lessons)
    {
        // Saving replaces the list. A null array throws in the foreach.
        DeleteLessons();
        foreach (Lesson lesson in lessons)
        {
            this.lessons.Add(lesson);
        }
    }

    public void DeleteLessons()
    {
        lessons.Clear();
    }

}
