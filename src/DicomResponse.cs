/*
 * A plain holder for two strings, data and type, with no behavior.
 */
using UnityEngine;

public class DicomResponse
{
    public string data;
    public string type;
}
