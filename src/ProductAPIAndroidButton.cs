/*
 * Holds a component whose SetButton takes an active flag and an item name; its body is empty.
 */
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Button = UnityEngine.UIElements.Button;
using File = System.IO.File;

public class ProductAPIAndroidButton : MonoBehaviour
{
    public void SetButton(bool isActive, string itemName)
    {
    }

}
