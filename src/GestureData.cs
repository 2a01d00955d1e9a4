/*
 * Serializable record of one hand pose: six finger readings that the gesture detectors compare
 * against live values, plus a name, an event and an animator blend value.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public struct GestureData
{
    public string name;
    public float indexPinch;
    public float thumbFingerCurl;
    public float indexFingerCurl;
    public float middleFingerCurl;
    public float ringFingerCurl;
    public float pinkyFingerCurl;
    public UnityEvent onRecognized;
    public float blendTreeValue;

    /// <summary>
    /// Logs the sum of the six readings' absolute values; readings 0.1, 0.2, 0.3 and three zeros
    /// log "name: 0.6".
    /// </summary>
    public void curlToplam(){
                float sumDistance = 0f;
                sumDistance += Mathf.Abs(indexPinch);
                sumDistance += Mathf.Abs(thumbFingerCurl);
                sumDistance += Mathf.Abs(indexFingerCurl);
                sumDistance += Mathf.Abs(middleFingerCurl);
                sumDistance += Mathf.Abs(ringFingerCurl);
                sumDistance += Mathf.Abs(pinkyFingerCurl);
                Debug.Log(name + ": "+ sumDistance);
    }

}
