/*
 * Checks the payment form and posts it to the server to buy a plan. MakePayment, called through
 * the static instance, for example once the CVV field is complete, trims and validates each field
 * in order and stops at the first failure with a user notification. Only when every check passes
 * does SendPaymentRequest post the fields, with the current email and planType, as a form. It then
 * turns the JSON reply into a success message or one of several error texts.
 */
using UnityEngine;
using UnityEngine.Video;
using TMPro;
using System.Collections;
using UnityEngine.Networking;
using Microsoft.MixedReality.Toolkit.UI;

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Set in Start; PaymentInputFieldHandler reaches MakePayment through it, so it is null until
    /// this Start has run.
    /// </summary>
    public static UpgradeManager instance;

    public VideoPlayer planTeaserPlayer;
    public ButtonConfigHelper purchasePlanBCH;
    public GameObject planPurchasePanel;
    public GameObject purchasedPanel;

    [Header("Payment Info Fields")]
    [SerializeField] public TMP_InputField fullNameInput;
    [SerializeField] public TMP_InputField cardNumberInput;
    [SerializeField] public TMP_InputField expiryDateInput;
    [SerializeField] public TMP_InputField cvvInput;

    /// <summary>
    /// Posted as the planType field; this class only reads it.
    /// </summary>
    [HideInInspector] public string planType;

    public void MakePayment()
    {
        // Clean text inputs (trim spaces)
        string fullName = fullNameInput.text.Trim();
        // Spaces added by the card formatter are removed so the length check sees 16 bare digits.
        string cardNumber = cardNumberInput.text.Replace(" ", "").Trim();
        string expireDate = expiryDateInput.text.Trim();
        string cvv = cvvInput.text.Trim();

        // Validation
        if (string.IsNullOrEmpty(fullName))
        {
            UserNotification.instance.ShowMessage("Full Name is required.", false, false);
            return;
        }

        // Splits on single spaces after trimming, so any inner space passes: "Ann Lee" gives 2
        // parts, "Ann" gives 1 and fails.
        if (fullName.Split(' ').Length < 2)
        {
            UserNotification.instance.ShowMessage("Full Name must include at least two words (e.g., first and last name).", false, false);
            return;
        }
        // The card must be exactly 16 digits, just as the CVV check below requires exactly 3.
        if (cardNumber.Length != 16 || !IsDigitsOnly(cardNumber))
        {
            UserNotification.instance.ShowMessage("Invalid card number. Card number must be 16 digits.", false, false);
            return;
        }

        // Validation for Expiry Date (MM/YY)
        if (!IsValidExpiryDate(expireDate))
        {
            UserNotification.instance.ShowMessage("Invalid expiry date. Format must be MM/YY and should be a future date.", false, false);
            return;
        }

        if (cvv.Length != 3 || !IsDigitsOnly(cvv))
        {
            UserNotification.instance.ShowMessage("Invalid CVV. CVV must be 3 digits.", false, false);
            return;
        }

        // The request runs as a coroutine, so MakePayment returns before any reply.
        StartCoroutine(SendPaymentRequest(fullName, cardNumber, expireDate, cvv));
    }

    // Helper function to check if string contains only digits
    private bool IsDigitsOnly(string str)
    {
        // An empty string returns true, so callers check length first.
        foreach (char c in str)
        {
            if (!char.IsDigit(c))
            {
                return false;
            }
        }
        return true;
    }

    // Helper function to validate Expiry Date (MM/YY)
    private bool IsValidExpiryDate(string expiryDate)
    {
        // Requires the MM/YY shape: five characters with a slash at index 2.
        if (expiryDate.Length != 5 || expiryDate[2] != '/')
        {
            return false;
        }

        // Split into month and year
        string[] parts = expiryDate.Split('/');
        if (parts.Length != 2)
        {
            return false;
        }

        // Parse month and year
        if (!int.TryParse(parts[0], out int month) || month < 1 || month > 12)
        {
            return false;
        }

        // int.TryParse also accepts a sign, so "12/-1" parses as -1 and becomes 1999, which is in
        // the past.
        if (!int.TryParse(parts[1], out int year))
        {
            return false;
        }

        // Convert year to full year (assuming year is in 21st century)
        year += 2000;

        // Get current date
        System.DateTime currentDate = System.DateTime.Now;
        // Example: 12/30 becomes 2030-12-01, then one month on and a day back gives 2030-12-31, so
        // a card counts as valid through its expiry month.
        System.DateTime expiryDateTime = new System.DateTime(year, month, 1);
        expiryDateTime = expiryDateTime.AddMonths(1).AddDays(-1);  // End of the expiry month

        // Ensure that expiry date is in the future
        return expiryDateTime >= currentDate;
    }


    private IEnumerator SendPaymentRequest(string fullName, string cardNumber, string expireDate, string cvv)
    {
        // The payer's email comes from UsersInRoomServerSync, which login sets to the nickname.
        string email = UsersInRoomServerSync.instance.currentEmail;
        
        WWWForm form = new WWWForm();
        form.AddField("fullname", fullName);
        form.AddField("email", email);
        form.AddField("planType", planType);
        form.AddField("cardNumber", cardNumber);
        form.AddField("expireDate", expireDate);
        form.AddField("cvv", cvv);

        Debug.Log("Sending Payment Request!");
        // Posted as form fields to the server base URL plus the payment path.
        string url = GlobalVariables.serverURL + "payment/paymentInfo";
        // The using block disposes the request after the reply is handled.
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, form))
        {
            // After the reply, connection and HTTP errors show one generic message; any other
            // result is parsed as JSON.
            yield return webRequest.SendWebRequest();  // Wait for response

            // Handle response
            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                UserNotification.instance.ShowMessage("Payment request failed: Unable to connect to the server. Please try again.", false, false);
            }
            else
            {
                // JsonUtility throws on malformed JSON, which the catch turns into a logged error
                // and a notification.
                try
                {
                    // Deserialize response
                    ResponseData responseData = JsonUtility.FromJson<ResponseData>(webRequest.downloadHandler.text);
    
                    // A null result is reported as an unprocessable response.
                    if (responseData != null)
                    {
                        if (responseData.success)
                        {
                            UserNotification.instance.ShowMessage("Payment successful! Your plan has been activated.", false, false);
                            // On success only the purchase panel is closed; the inputs keep their
                            // text.
                            planPurchasePanel.SetActive(false);
                        }
                        else
                        {
                            // Known server error codes map to friendly texts; any other code gets
                            // the generic message.
                            string message = responseData.message switch
                            {
                                "InvalidCardNumber" => "The card number you entered is invalid. Please check and try again.",
                                "InsufficientFunds" => "Your card does not have enough funds to complete the purchase. Please use a different card or check your balance.",
                                "ExpiredCard" => "The card you entered has expired. Please use a valid card to proceed.",
                                "InvalidCVV" => "The CVV code you entered is incorrect. Please double-check and try again.",
                                "PaymentDeclined" => "Your payment was declined by the bank. Please contact your bank or use a different card.",
                                "InvalidExpiryDate" => "The card's expiry date is invalid. Please enter the correct date and try again.",
                                "ServerError" => "We encountered a problem processing your payment. Please try again later or contact support.",
                                "FraudDetection" => "Your payment was flagged for potential fraud. Please contact your bank or try a different payment method.",
                                "PlanAlreadyActive" => "You already have an active plan. There's no need to make a new payment.",
                                _ => "An unexpected error occurred. Please try again or contact support if the issue persists."
                            };
                            UserNotification.instance.ShowMessage(message, false, false);
                        }
                    }
                    else
                    {
                        UserNotification.instance.ShowMessage("Payment response could not be processed. Please contact support if the issue persists.", false, false);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Failed to parse payment response: " + e.Message);
                    UserNotification.instance.ShowMessage("An error occurred while processing the payment response. Please try again or contact support.", false, false);
                }
            }
        }
    }

    public void ClearInputTexts()
    {
        // Assigning text rather than using SetTextWithoutNotify raises each field's onValueChanged
        // listeners.
        fullNameInput.text = "";
        cardNumberInput.text = "";
        expiryDateInput.text = "";
        cvvInput.text = "";
    }

    void Start()
    {
        instance = this;
    }
}
