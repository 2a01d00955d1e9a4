/*
 * Serializable account record nested in ResponseData; AuthManager reads its username, email and
 * company into PlayerPrefs after a successful login.
 */
using UnityEngine;

[System.Serializable]
public class User
{
    public string username;
    public string email;
    public string company;
    public string companyName;
    public string avatar;
    public bool isPaid;
    public bool isClassModuleActive;
    public bool isMrModuleActive;
    public bool isQuizModuleActive;
    public bool isMinigameModuleActive;
    public bool isLogin;
    public bool hasActivePackage;
    public int numberOfPeople;
    public string userid;
    public string[] roles;
}
