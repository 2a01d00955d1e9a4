using System.Collections.Generic;
using UnityEngine;

public class SegmentButtonChangeGraphics : MonoBehaviour
{
    public MeshRenderer holographic;
    public List<Material> materials;

    public SpriteRenderer spriteRenderer;
    public Sprite[] sprites;

    /// <summary>
    /// segIndex counts from 1 and is clamped to the shorter list. With 3 materials and 5 sprites, 7
    /// gives index 2 and 0 gives index 0.
    /// </summary>
    public void ChangeGraphics(int segIndex)
    {
        int index = Mathf.Clamp(segIndex - 1, 0, Mathf.Min(materials.Count, sprites.Length) - 1);
        holographic.sharedMaterial = materials[index];
        spriteRenderer.sprite = sprites[index];
    }
}
