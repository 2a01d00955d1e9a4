/*
 * Serializable reply carrying a success flag, a message and a user.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class SQLResponse
{
    public bool success;
    public string message;
    public User user;
}
