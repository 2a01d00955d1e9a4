/*
 * Helpers that hide a given object when GlobalVariables reports a WebGL build and that write the
 * demo flag into GlobalVariables.
 */
using UnityEngine;

public class ObjectActivator : MonoBehaviour
{
    public void MakeObjectInactiveIfWebgl(GameObject obj)
    {
        if (GlobalVariables.instance.isWebGL)
        {
            obj.SetActive(false);
        }
    }

    public void SetIsDemo(bool isDemo)
    {
        GlobalVariables.instance.IsDemo = isDemo;
    }
}
