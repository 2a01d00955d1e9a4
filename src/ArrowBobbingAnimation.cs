/*
 * Bobs the object vertically around its starting local position on a sine wave, keeping x and z
 * fixed.
 */
using UnityEngine;

public class ArrowBobbingAnimation : MonoBehaviour
{
    public float bobbingSpeed = 1.5f;
    public float bobbingHeight = 0.1f;

    private Vector3 startPos;

    void Start()
    {
        startPos = transform.localPosition;
    }

    void Update()
    {
        // With height 0.1, y swings between start minus 0.1 and start plus 0.1.
        float newY = startPos.y + Mathf.Sin(Time.time * bobbingSpeed) * bobbingHeight;
        transform.localPosition = new Vector3(startPos.x, newY, startPos.z);
    }
}
