/*
 * Pairs an organ name with a long description on a component attached to scene objects.
 */
using System;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using TMPro;



[Serializable]
public class OrganObject : MonoBehaviour {
    public string OrganName;
    [TextArea(15, 20)] public string Description;
}
