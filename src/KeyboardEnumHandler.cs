/*
 * Maps one virtual on-screen key, held in vKey, either to a Unity KeyCode for polling physical
 * input or to a character edited into the active text field. HandleVirtualKeyPress asks the
 * KeyboardInputFieldHandler singleton for its active field, then rewrites that field's text and
 * caret. IsVirtualKeyDown instead converts vKey with ToKeyCode and polls Unity input. Each path
 * uses its own explicit switch, so a key missing from one of them yields KeyCode.None or no
 * character on that path only.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class KeyboardEnumHandler : MonoBehaviour
{

	//Variables
	public VirtualKey vKey;

    //Code
    public KeyCode ToKeyCode(VirtualKey vKey)
    {
        // Names pair one to one. At has no case, so like None it falls to the default
        // KeyCode.None, and IsVirtualKeyDown can never report it.
        switch (vKey)
        {
            // Letters A–Z
            case VirtualKey.A: return KeyCode.A;
            case VirtualKey.B: return KeyCode.B;
            case VirtualKey.C: return KeyCode.C;
            case VirtualKey.D: return KeyCode.D;
            case VirtualKey.E: return KeyCode.E;
            case VirtualKey.F: return KeyCode.F;
            case VirtualKey.G: return KeyCode.G;
            case VirtualKey.H: return KeyCode.H;
            case VirtualKey.I: return KeyCode.I;
            case VirtualKey.J: return KeyCode.J;
            case VirtualKey.K: return KeyCode.K;
            case VirtualKey.L: return KeyCode.L;
            case VirtualKey.M: return KeyCode.M;
            case VirtualKey.N: return KeyCode.N;
            case VirtualKey.O: return KeyCode.O;
            case VirtualKey.P: return KeyCode.P;
            case VirtualKey.Q: return KeyCode.Q;
            case VirtualKey.R: return KeyCode.R;
            case VirtualKey.S: return KeyCode.S;
            case VirtualKey.T: return KeyCode.T;
            case VirtualKey.U: return KeyCode.U;
            case VirtualKey.V: return KeyCode.V;
            case VirtualKey.W: return KeyCode.W;
            case VirtualKey.X: return KeyCode.X;
            case VirtualKey.Y: return KeyCode.Y;
            case VirtualKey.Z: return KeyCode.Z;
            case VirtualKey.Alpha0: return KeyCode.Alpha0;
            case VirtualKey.Alpha1: return KeyCode.Alpha1;
            case VirtualKey.Alpha2: return KeyCode.Alpha2;
            case VirtualKey.Alpha3: return KeyCode.Alpha3;
            case VirtualKey.Alpha4: return KeyCode.Alpha4;
            case VirtualKey.Alpha5: return KeyCode.Alpha5;
            case VirtualKey.Alpha6: return KeyCode.Alpha6;
            case VirtualKey.Alpha7: return KeyCode.Alpha7;
            case VirtualKey.Alpha8: return KeyCode.Alpha8;
            case VirtualKey.Alpha9: return KeyCode.Alpha9;
            // Function keys
            case VirtualKey.F1: return KeyCode.F1;
            case VirtualKey.F2: return KeyCode.F2;
            case VirtualKey.F3: return KeyCode.F3;
            case VirtualKey.F4: return KeyCode.F4;
            case VirtualKey.F5: return KeyCode.F5;
            case VirtualKey.F6: return KeyCode.F6;
            case VirtualKey.F7: return KeyCode.F7;
            case VirtualKey.F8: return KeyCode.F8;
            case VirtualKey.F9: return KeyCode.F9;
            case VirtualKey.F10: return KeyCode.F10;
            case VirtualKey.F11: return KeyCode.F11;
            case VirtualKey.F12: return KeyCode.F12;
            // Modifiers & Arrows
            case VirtualKey.LeftShift: return KeyCode.LeftShift;
            case VirtualKey.RightShift: return KeyCode.RightShift;
            case VirtualKey.LeftControl: return KeyCode.LeftControl;
            case VirtualKey.RightControl: return KeyCode.RightControl;
            case VirtualKey.LeftAlt: return KeyCode.LeftAlt;
            case VirtualKey.RightAlt: return KeyCode.RightAlt;
            case VirtualKey.UpArrow: return KeyCode.UpArrow;
            case VirtualKey.DownArrow: return KeyCode.DownArrow;
            case VirtualKey.LeftArrow: return KeyCode.LeftArrow;
            case VirtualKey.RightArrow: return KeyCode.RightArrow;
            //  Editing Keys
            case VirtualKey.Backspace: return KeyCode.Backspace;
            case VirtualKey.Tab: return KeyCode.Tab;
            case VirtualKey.Return: return KeyCode.Return;
            case VirtualKey.Escape: return KeyCode.Escape;
            case VirtualKey.Space: return KeyCode.Space;

            // Punctuation Keys
            case VirtualKey.Comma: return KeyCode.Comma;
            case VirtualKey.Period: return KeyCode.Period;
            case VirtualKey.Slash: return KeyCode.Slash;
            case VirtualKey.Semicolon: return KeyCode.Semicolon;
            case VirtualKey.Quote: return KeyCode.Quote;
            case VirtualKey.LeftBracket: return KeyCode.LeftBracket;
            case VirtualKey.RightBracket: return KeyCode.RightBracket;
            case VirtualKey.Backslash: return KeyCode.Backslash;
            case VirtualKey.Minus: return KeyCode.Minus;
            case VirtualKey.Equals: return KeyCode.Equals;
            default:
                return KeyCode.None;
        }
    }

    //Method that will return true if a specific key is down
    public bool IsVirtualKeyDown()
    {
        // Unmapped keys return false before Unity input is queried. GetKeyDown is true only on the
        // frame the key goes down, so a caller must check again every frame.
        KeyCode key = ToKeyCode(vKey);
        if (key == KeyCode.None) return false;
        return Input.GetKeyDown(key);
    }

    public void HandleVirtualKeyPress()
    {
        // The press edits the field from vKey directly, without ToKeyCode, so At still types a
        // character here.
        Debug.Log($"Virtual key pressed: {vKey}");
        InjectKeyToInputField(vKey);
    }

    //Injects the key into a TMP_InputField (text field)
    private void InjectKeyToInputField(VirtualKey key)
    {
        // KeyboardInputFieldHandler.instance must already exist or this line throws. A null field,
        // or one that is inactive or disabled, makes the press do nothing.
        TMP_InputField inputField = KeyboardInputFieldHandler.instance.GetActiveInputField();
        if (inputField == null || inputField.isActiveAndEnabled == false)
        {
            Debug.Log("No active input field was found");
            return;
        }
        // Edits work on a local copy of the text and caret, and both are written back together at
        // the end.
        int caretIndex = inputField.caretPosition;
        string text = inputField.text;

        switch (key)
        {
            case VirtualKey.Backspace:
                // Removes the character before the caret. For example, "abc" with caret 2 becomes
                // "ac" with caret 1. At caret 0 nothing changes.
                if (caretIndex > 0 && text.Length > 0)
                {
                    text = text.Remove(caretIndex - 1, 1);
                    caretIndex--;
                }
                break;
            case VirtualKey.Tab:
                text = text.Insert(caretIndex, "\t");
                caretIndex++;
                break;
            case VirtualKey.Space:
                text = text.Insert(caretIndex, " ");
                caretIndex++;
                break;
            // Return makes no edit, but the unchanged text and caret are still written back below.
            case VirtualKey.Return:
                break;
            default:
                // Handle letters, numbers, punctuation
                char c = VirtualKeyToChar(key);
                // Arrows, modifiers, function keys and Escape map to '\0' and are ignored.
                if (c != '\0')
                {
                    text = text.Insert(caretIndex, c.ToString());
                    caretIndex++;
                }
                break;
        }

        // Update the InputField
        inputField.text = text;
        // The caret is set after the text so it indexes the new string. Typing 'x' at caret 1 in
        // "ab" gives "axb" with caret 2.
        inputField.caretPosition = caretIndex;
    }

    //Converting a VirtualKey into a char used for placing it into the input field
    private char VirtualKeyToChar(VirtualKey key)
    {
        // If between A & Z(letters)
        if (key >= VirtualKey.A && key <= VirtualKey.Z)
        {
            // Relies on A through Z being consecutive in the enum. C is 2 past A, so 'a' + 2 gives
            // 'c'. Shift is never checked, so letters are always lowercase.
            return (char)('a' + (key - VirtualKey.A));
        }

        // Numbers
        switch (key)
        {
            case VirtualKey.Alpha0: return '0';
            case VirtualKey.Alpha1: return '1';
            case VirtualKey.Alpha2: return '2';
            case VirtualKey.Alpha3: return '3';
            case VirtualKey.Alpha4: return '4';
            case VirtualKey.Alpha5: return '5';
            case VirtualKey.Alpha6: return '6';
            case VirtualKey.Alpha7: return '7';
            case VirtualKey.Alpha8: return '8';
            case VirtualKey.Alpha9: return '9';
                // Punctuation
            case VirtualKey.Comma: return ',';
            case VirtualKey.Period: return '.';
            case VirtualKey.Slash: return '/';
            case VirtualKey.Semicolon: return ';';
            case VirtualKey.Quote: return '\'';
            case VirtualKey.LeftBracket: return '[';
            case VirtualKey.RightBracket: return ']';
            case VirtualKey.Backslash: return '\\';
            case VirtualKey.Minus: return '-';
            case VirtualKey.Equals: return '=';
            // At yields a character here although ToKeyCode has no mapping for it.
            case VirtualKey.At: return '@';

            default:
                return '\0'; // '\0' means "no char"
        }
    }

    /// <summary>
    /// A through Z must stay contiguous for the range check and arithmetic in VirtualKeyToChar.
    /// None is first, so it is value 0 and the default for an unset field.
    /// </summary>
    public enum VirtualKey
    {
        None,

        // Letters
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,

        // Digit row
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,

        // Function & modifiers
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow,

        // Editing / Navigation
        Backspace, Tab, Return, Escape, Space,

        // Punctuation
        Comma, Period, Slash, Semicolon, Quote, LeftBracket, RightBracket,
        Backslash, Minus, Equals, At
    }
}
