using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Reformats the card, expiry and CVV fields as the user types and moves focus forward. A complete
/// CVV submits the payment.
/// </summary>
public class PaymentInputFieldHandler : MonoBehaviour
{
    [Header("Input Fields")]
    public TMP_InputField cardNumberInput;
    public TMP_InputField expiryDateInput;
    public TMP_InputField cvvInput;

    /// <summary>
    /// Shared by the card and expiry handlers. While it is set, both return early, so the next
    /// keystroke before the caret reset is ignored.
    /// </summary>
    private bool isRepositioningCaret;

    private void Start()
    {
        // Attach listeners to input fields
        cardNumberInput.onValueChanged.AddListener(FormatCardNumber);
        expiryDateInput.onValueChanged.AddListener(FormatExpiryDate);
        cvvInput.onValueChanged.AddListener(FormatCVV);
    }

    private void FormatCardNumber(string input)
    {
        if (isRepositioningCaret)
            return;

        // Spaces from the previous pass are removed, so the groups are rebuilt from the raw
        // characters each time.
        string cleanInput = input.Replace(" ", "");
        string formattedCardNumber = "";

        for (int i = 0; i < cleanInput.Length; i++)
        {
            // A space goes before every fourth character after the first, so "1234567812345678"
            // becomes "1234 5678 1234 5678" (19 characters).
            if (i > 0 && i % 4 == 0) formattedCardNumber += " ";
            formattedCardNumber += cleanInput[i];
        }

        isRepositioningCaret = true;
        cardNumberInput.SetTextWithoutNotify(formattedCardNumber);
        // With a zero delay, the reset runs on a later frame, after the field has finished
        // handling the keystroke, so the caret ends up at the end.
        Invoke(nameof(ResetCardNumberCaret), 0f); // Delay caret reset
        
        // Automatically move to expiry date input if 16 digits are entered
        if (cleanInput.Length == 16)
        {
            // The delay lets this field finish updating before focus moves.
            Invoke(nameof(FocusOnExpiryDate), 0.1f);
        }
    }

    private void FocusOnExpiryDate()
    {
        FocusNextInputField(expiryDateInput);
    }

    // Reset caret position after the input field processes the change
    private void ResetCardNumberCaret()
    {
        cardNumberInput.caretPosition = cardNumberInput.text.Length;
        isRepositioningCaret = false;
    }

    private void FormatExpiryDate(string input)
    {
        if (isRepositioningCaret)
            return;

        string numericInput = "";

        // Filter out non-digit characters
        foreach (char c in input)
        {
            if (char.IsDigit(c))
            {
                numericInput += c;
            }
        }

        string formattedDate = "";

        // Format the date while inserting the '/' automatically
        if (numericInput.Length <= 2)
        {
            formattedDate = numericInput;
        }
        else
        {
            // The slash goes after the month digits, so "1225" becomes "12/25".
            formattedDate = numericInput.Substring(0, 2) + "/" + numericInput.Substring(2);
        }

        // Restrict total length to 5 characters (MM/YY)
        if (formattedDate.Length > 5)
        {
            // Six digits "122599" first give "12/2599", which is cut to "12/25".
            formattedDate = formattedDate.Substring(0, 5);
        }

        // Update the input field without triggering the event again
        isRepositioningCaret = true;
        expiryDateInput.SetTextWithoutNotify(formattedDate);
        Invoke(nameof(ResetExpiryDateCaret), 0f);

        // Move to CVV input only if the full date is entered
        if (formattedDate.Length == 5)
        {
            Invoke(nameof(FocusOnCVV), 0.1f);  // Use delay to ensure proper input field switching
        }
    }

    private void ResetExpiryDateCaret()
    {
        expiryDateInput.caretPosition = expiryDateInput.text.Length;
        isRepositioningCaret = false;
    }

    private void FocusOnCVV()
    {
        FocusNextInputField(cvvInput);
    }

    private void FormatCVV(string input)
    {
        if (isRepositioningCaret)
            return;

        string numericInput = "";

        foreach (char c in input)
        {
            if (char.IsDigit(c))
            {
                numericInput += c;
            }
        }

        if (numericInput.Length > 3)
        {
            numericInput = numericInput.Substring(0, 3);
        }

        // This field moves the caret at once and never sets isRepositioningCaret.
        cvvInput.SetTextWithoutNotify(numericInput);
        cvvInput.caretPosition = numericInput.Length;
        
        if (numericInput.Length == 3)
        {
            // Completing three digits starts the payment after a short delay.
            Invoke(nameof(MakePayment), 0.1f);
        }
    }

    private void MakePayment()
    {
        UpgradeManager.instance.MakePayment();
    }

    // Method to move to the next input field
    private void FocusNextInputField(TMP_InputField nextField)
    {
        // Both selecting the object and activating the field are needed for the next field to take
        // typing straight away.
        EventSystem.current.SetSelectedGameObject(nextField.gameObject);
        nextField.ActivateInputField();
    }
}
