using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Touch drawing on Android, using only the first touch.
/// </summary>
public class BrushMarkerTouch : MonoBehaviour
{
    public LayerMask chalkboardLayer; // Layer to hit against all items
    private bool isDrawing = false;
    private Coroutine drawingCoroutine;

    [Range(0.001f, 0.1f)]
    public float brushSampleInterval = 0.025f;

    void Update()
    {
        // Other platforms never draw through this component.
        if (!GlobalVariables.instance.isAndroid)
        {
            return;
        }
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            Ray ray = Camera.main.ScreenPointToRay(touch.position);
            RaycastHit hit;

            if (touch.phase == TouchPhase.Began)
            {
                // A stroke starts only when the touch begins on a Chalkboard-tagged collider. A
                // touch that starts elsewhere never draws, even when it is dragged onto the board.
                if (Physics.Raycast(ray, out hit, 250f, chalkboardLayer))
                {
                    if (hit.collider.CompareTag("Chalkboard"))
                    {
                        PaintBrushController.instance.transform.position = hit.point;
                        isDrawing = true;
                        // Keeps a second sampling loop from running alongside the first.
                        if (drawingCoroutine == null)
                        {
                            drawingCoroutine = StartCoroutine(CallBrushFactory());
                        }
                    }
                    else
                    {
                        StopDrawing();
                    }
                }
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                if (isDrawing)
                {
                    // Leaving the board mid-stroke ends the stroke, and drawing again needs a new
                    // touch.
                    if (Physics.Raycast(ray, out hit, 250f, chalkboardLayer))
                    {
                        PaintBrushController.instance.transform.position = hit.point;
                    }
                    else
                    {
                        StopDrawing();
                    }
                }
            }
            else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                StopDrawing();
            }
        }
        else
        {
            // StopDrawing runs on every frame without a touch, so BrushDestroyer is called on each
            // of those frames.
            StopDrawing();
        }

    }

    /// <summary>
    /// Spawns one brush sample per brushSampleInterval. At 0.025 s that is about 40 samples a
    /// second.
    /// </summary>
    IEnumerator CallBrushFactory()
    {
        while (isDrawing)
        {
            PaintBrushController.instance.BrushFactory();
            yield return new WaitForSeconds(brushSampleInterval);
        }
    }

    void StopDrawing()
    {
        isDrawing = false;
        if (drawingCoroutine != null)
        {
            StopCoroutine(drawingCoroutine);
            drawingCoroutine = null;
        }
        PaintBrushController.instance.BrushDestroyer();
    }

}
