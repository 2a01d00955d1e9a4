/*
 * Serializable shape of the server's login and registration replies.
 */
using UnityEngine;

[System.Serializable]
public class ResponseData
{
    public bool success;
    public string message;
    public User user;
}
