/*
 * Walks the plan upgrade screen: the teacher picks a plan, and the card form reformats and caps
 * its fields while moving focus from one to the next. The first test expects a well-formed card to
 * be sent and come back declined, with the purchase panel left open. The second expects each
 * malformed field to be refused with its own notice, and no decline to follow within half a
 * second.
 */
using System;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    public class PaymentTests
    {
        const string Declined = "Your payment was declined by the bank. Please contact your bank or use a different card.";
        /// <summary>
        /// Month 12 with a two-digit year two years ahead, formatted "00" so a one-digit remainder
        /// keeps its leading zero. The date stays in the future whenever the test runs.
        /// </summary>
        static readonly string Expiry = "12" + (DateTime.Now.Year % 100 + 2).ToString("00");

        static string Text(string field)
        {
            return Device.Find(field).GetComponent<TMP_InputField>().text;
        }

        static string Selected
        {
            // The name of the field that currently holds focus, used to check the form's automatic
            // moves.
            get { return EventSystem.current.currentSelectedGameObject.name; }
        }

        static void Fill(string name, string card, string expiry, string cvv)
        {
            foreach (var (field, text) in new[] { ("FullNameInput", name), ("CardNumberInput", card), ("ExpiryDateInput", expiry), ("CvvInput", cvv) })
            {
                Player.Type(field, text);
                // Five frames let the field's formatting and focus change run before the next
                // field is typed.
                Player.Frames(5);
            }
        }

        [Fact]
        public void APlanIsPickedAndTheCardTypedSentAndAnswered()
        {
            Player.Boot();
            Player.TeacherLogin();
            ActivityPerformer activity = new GameObject("Activity").AddComponent<ActivityPerformer>();
            for (int i = 0; i < 4; i++)
                activity.PerformActivity();
            Player.Press("PaymentButton");
            Assert.True(Player.InScene("Plan Upgrade"));
            Player.Press("MonthlyUpgradeButton");
            Assert.Equal("Monthly", UpgradeManager.instance.planType);

            Player.Type("FullNameInput", "Ada Lovelace");
            Player.Type("CardNumberInput", "4111111111111111");
            Player.Frames(5);
            // The 16 digits are grouped by fours, and a complete number moves focus to the expiry
            // field.
            Assert.Equal("4111 1111 1111 1111", Text("CardNumberInput"));
            Assert.Equal("ExpiryDateInput", Selected);
            Player.Type("ExpiryDateInput", Expiry);
            Player.Frames(5);
            // The slash goes in after the month, and a complete date moves focus to the CVV.
            Assert.Equal(Expiry.Insert(2, "/"), Text("ExpiryDateInput"));
            Assert.Equal("CvvInput", Selected);
            Player.Type("CvvInput", "1234");
            // Typing "1234" keeps only three digits.
            Assert.Equal("123", Text("CvvInput"));

            // The card is sent without a purchase press, and the declined message is expected to
            // show while the panel stays open.
            Assert.True(Player.Until(() => Player.Notice == Declined));
            Assert.True(Player.Active("PlanPurchasePanel"));
        }

        [Fact]
        public void ACardFormWithAWrongFieldIsRefusedBeforeItIsSent()
        {
            Player.Boot();
            Player.TeacherLogin();
            SceneManager.LoadScene("Plan Upgrade");
            Assert.True(Player.InScene("Plan Upgrade"));
            Player.Press("YearlyUpgradeButton");
            // Each row is a single-word name, a 12-digit card, an expiry in the past or a 2-digit
            // CVV, paired with the start of its refusal notice.
            foreach (var (name, card, expiry, cvv, refusal) in new[]
            {
                ("Ada", "4111111111111111", Expiry, "123", "Full Name must include"),
                ("Ada Lovelace", "411111111111", Expiry, "123", "Invalid card number"),
                ("Ada Lovelace", "4111111111111111", "0120", "123", "Invalid expiry date"),
                ("Ada Lovelace", "4111111111111111", Expiry, "12", "Invalid CVV"),
            })
            {
                Fill(name, card, expiry, cvv);
                Player.Press("PurchaseButton");
                Assert.StartsWith(refusal, Player.Notice);
                // Polls only half a second and expects false, showing the form refused before a
                // bank answer could arrive.
                Assert.False(Player.Until(() => Player.Notice == Declined, 0.5f), refusal);
            }
        }
    }
}
