/*
 * A plain holder for two strings, type and data, with no behavior.
 */
using UnityEngine;

public class NiftiResponse
{
    public string type;
    public string data;
}
