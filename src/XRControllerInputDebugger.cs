/*
 * Four public methods, each of which writes a fixed log message naming one controller button when
 * it is invoked.
 */
using UnityEngine;

public class XRControllerInputDebugger : MonoBehaviour
{

    public void DebugRightHandB()
    {
        Debug.Log("Sağ el B butonu çalıştı");
    }

    public void DebugRightHandA()
    {
        Debug.Log("Sağ el A butonu çalıştı");
    }

    public void DebugLeftHandY()
    {
        Debug.Log("Sol el Y butonu çalıştı");
    }

    public void DebugLeftHandX()
    {
        Debug.Log("Sol el X butonu çalıştı");
    }
}
