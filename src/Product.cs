/*
 * Serializable product record with name, texture, URLs, category and id; Preserve keeps its
 * members from being stripped.
 */
using UnityEngine.Scripting;

[System.Serializable]
[Preserve]
public class Product
{
    [Preserve]
    public string name { get; set; }

    [Preserve]
    public string texture { get; set; }

    [Preserve]
    public string url { get; set; }

    [Preserve]
    public string webUrl { get; set; }

    [Preserve]
    public string category { get; set; }

    [Preserve]
    public string _id { get; set; }
}
