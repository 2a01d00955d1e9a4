using System;
using Microsoft.MixedReality.Toolkit.Experimental.UI;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

/// <summary>
/// Opens the small Yes/No dialog and passes its result on to DialogClosed.
/// </summary>
public class DialogExampleController : MonoBehaviour
{
    public GameObject dialogPrefabSmall;

    public event Action<DialogResult> DialogClosed;

    public void OpenChoiceDialogSmall()
    {
        Dialog dialog = Dialog.Open(dialogPrefabSmall, DialogButtonType.Yes | DialogButtonType.No, "Confirm", "Do you want to continue?", true);
        dialog.OnClosed += OnClosedDialogEvent;
    }

    private void OnClosedDialogEvent(DialogResult result)
    {
        DialogClosed?.Invoke(result);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }  
   
}
