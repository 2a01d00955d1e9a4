using Microsoft.MixedReality.Toolkit.Input;
using TMPro;
using UnityEngine;

namespace Microsoft.MixedReality.Toolkit.Dwell
{
    /// <summary>
    /// Example showing how to perform a standard interaction (e.g. button click) via a dwell action.
    /// </summary>
    [AddComponentMenu("Scripts/MRTK/Examples/InstantDwellSample")]
    public class InstantDwellSample : BaseDwellSample
    {
        /// <summary>
        /// The parent whose TextMeshProUGUI children are incremented.
        /// </summary>
        [SerializeField]
        private Transform listItems;

        void Update()
        {
            // Update the progress bar transform to effectively increase a 'progress bar' towards the right while dwelling.
            var dwellProgress = DwellHandler.DwellProgress;
            // The x scale grows from 0 to 1 with dwell progress, and a z scale of 0 keeps the bar
            // flat.
            dwellVisualImage.transform.localScale = new Vector3(dwellProgress,1,0);
        }

        /// <inheritdoc/>
        public override void DwellCompleted(IMixedRealityPointer pointer)
        {
            // Reset progress bar to 0.
            dwellVisualImage.transform.localScale = Vector3.zero;
            base.DwellCompleted(pointer);
        }

        /// <inheritdoc/>
        public override void ButtonExecute()
        {
            // Increment list items by 5 when hovering over a button that triggers this method.
            foreach (var textMeshProGUI in listItems.GetComponentsInChildren<TextMeshProUGUI>())
            {
                // Each child text must hold an integer, or int.Parse throws FormatException. "7"
                // becomes "12".
                textMeshProGUI.text = (int.Parse(textMeshProGUI.text) + 5).ToString();
            }
        }
    }
}
