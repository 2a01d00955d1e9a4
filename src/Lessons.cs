/*
 * Serializable data shapes: Lessons wraps an array of Lesson records, each holding identifiers, a
 * role, room access details, tokens and flags for which modules are active.
 */
using UnityEngine;

[System.Serializable]
public class Lessons
{
    public Lesson[] lessons;
}

[System.Serializable]
public class Lesson
{
    public string _id;
    public string name;
    public string status;
    public string canvas_id;
    public string role;
    public string roomStatus;
    public string roomPassword;
    public string gptKey;
    public string photonToken;
    public string photon_id;
    public bool isClassModuleActive;
    public bool isQuizModuleActive;
    public bool isMinigameModuleActive;
    public bool isMrModuleActive;
    public string type;
}
