/*
 * Serializable user record holding a username and an email address.
 */
using UnityEngine;

[System.Serializable]
public class SQLUser
{
    public string username;
    public string email;
}
