using System;
using System.IO;
using System.Linq;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Photon.Pun;

namespace Start
{
    // The device stand-in: typed commands in place of the headset.
    //   press NAME | type NAME TEXT | slide NAME VALUE | key KEYCODE | say WORD | wait SECONDS | ls | quit
    //   remote join NICK | remote leave NICK | remote room NAME MASTER SCENE
    //   remote rpc NICK OBJECT METHOD ARGS... | remote sent
    public class Device
    {
        readonly TextWriter output;
        float waiting;

        public Device(TextWriter output)
        {
            this.output = output;
        }

        public bool Quit { get; private set; }

        public bool Busy
        {
            get { return waiting > 0f; }
        }

        public void FrameDone(float dt)
        {
            waiting -= dt;
        }

        public void Run(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return;
            string arg = parts.Length > 1 ? parts[1] : null;
            string rest = parts.Length > 2 ? parts[2] : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "press":
                    Say(Press(line.Trim().Substring(5).Trim()));
                    break;
                case "type":
                    Say(Type(arg, rest));
                    break;
                case "slide":
                    Say(Slide(arg, rest));
                    break;
                case "key":
                    if (Enum.TryParse(arg, true, out KeyCode key))
                    {
                        Engine.PressKey(key);
                        Say("key " + key);
                    }
                    else
                    {
                        Say("no such key: " + arg);
                    }
                    break;
                case "say":
                    string word = line.Trim().Substring(3).Trim();
                    int heard = ((MixedRealityInputSystem)CoreServices.InputSystem).RaiseSpeechKeyword(word);
                    Say($"said \"{word}\" ({heard} listening)");
                    break;
                case "wait":
                    float seconds = float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s) ? s : 1f;
                    waiting = seconds;
                    Say($"waiting {seconds} s");
                    break;
                case "ls":
                    Say(List());
                    break;
                case "remote":
                    try
                    {
                        Say(Remote(arg, rest));
                    }
                    catch (Exception e)
                    {
                        Say(e.Message);
                    }
                    break;
                case "quit":
                    Quit = true;
                    Say("quit");
                    break;
                default:
                    Say("commands: press NAME | type NAME TEXT | slide NAME VALUE | key KEYCODE | say WORD | wait SECONDS | ls | quit | remote ...");
                    break;
            }
        }

        void Say(string text)
        {
            output.WriteLine("> " + text);
        }

        // The other players of the room, played by the host: they join, leave, open a room and send RPCs.
        public static string Remote(string command, string rest)
        {
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (command)
            {
                case "join":
                    return "joined " + PhotonStandIn.Join(words[0]);
                case "leave":
                    PhotonStandIn.Leave(words[0]);
                    return words[0] + " left";
                case "room":
                    PhotonStandIn.CreateRemoteRoom(words[0], words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : "Lobby");
                    return $"room {words[0]} opened by {words[1]}";
                case "rpc":
                    GameObject target = Find(words[1]);
                    PhotonView view = target?.GetComponent<PhotonView>();
                    if (view == null)
                        return "no photon view on " + words[1];
                    PhotonStandIn.Rpc(words[0], view, words[2], words.Skip(3).Select(Argument).ToArray());
                    return $"{words[0]} sent {words[2]} to {words[1]}";
                case "sent":
                    return string.Join("\n", PhotonStandIn.Sent);
                default:
                    return "remote join NICK | remote leave NICK | remote room NAME MASTER SCENE | remote rpc NICK OBJECT METHOD ARGS... | remote sent";
            }
        }

        // An RPC argument as typed: a number, true/false, @NICK for a player, [a,b] for a string array, else text.
        static object Argument(string word)
        {
            if (int.TryParse(word, out int i))
                return i;
            if (float.TryParse(word, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f))
                return f;
            if (bool.TryParse(word, out bool b))
                return b;
            if (word.StartsWith("@"))
                return PhotonNetwork.CurrentRoom.Players.Values.First(p => p.NickName == word.Substring(1));
            if (word.StartsWith("[") && word.EndsWith("]"))
                return word.Trim('[', ']').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return word;
        }

        // The active object of that name, or else the button labelled so.
        public static GameObject Find(string name)
        {
            return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy)
                ?? Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.GetComponent<ButtonConfigHelper>()?.MainLabelText == name);
        }

        // Presses what a finger would: a button, an MRTK interactable or pressable button, a toggle.
        public static string Press(string name)
        {
            GameObject go = name == null ? null : Find(name);
            if (go == null)
                return "nothing active named " + name;
            if (go.GetComponent<Interactable>() is Interactable interactable)
            {
                if (!interactable.IsEnabled)
                    return name + " is disabled";
                interactable.TriggerOnClick();
            }
            else if (go.GetComponent<PressableButton>() is PressableButton pressable)
            {
                pressable.Press();
            }
            else if (go.GetComponent<Button>() is Button button)
            {
                if (!button.IsInteractable())
                    return name + " is not interactable";
                button.onClick.Invoke();
            }
            else if (go.GetComponent<ManipulationHandler>() is ManipulationHandler handler)
            {
                var grab = new ManipulationEventData { ManipulationSource = go };
                handler.OnManipulationStarted.Invoke(grab);
                handler.OnManipulationEnded.Invoke(grab);
                return "grabbed and let go " + name;
            }
            else if (go.GetComponent<Toggle>() is Toggle toggle)
            {
                toggle.isOn = !toggle.isOn;
                return $"{name} is {(toggle.isOn ? "on" : "off")}";
            }
            else
            {
                return name + " cannot be pressed";
            }
            return "pressed " + name;
        }

        public static string Type(string name, string text)
        {
            GameObject go = name == null ? null : Find(name);
            if (go == null)
                return "nothing active named " + name;
            if (go.GetComponent<TMP_InputField>() is TMP_InputField tmp)
            {
                tmp.Select();
                tmp.text = text;
                tmp.onEndEdit.Invoke(text);
            }
            else if (go.GetComponent<InputField>() is InputField field)
            {
                field.text = text;
                field.onEndEdit.Invoke(text);
            }
            else
            {
                return name + " takes no text";
            }
            return $"typed into {name}";
        }

        // Moves a pinch slider (0 to 1) or a UI slider to the value, as a hand would.
        public static string Slide(string name, string value)
        {
            GameObject go = name == null ? null : Find(name);
            if (go == null)
                return "nothing active named " + name;
            if (!float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v))
                return "not a number: " + value;
            if (go.GetComponent<PinchSlider>() is PinchSlider pinch)
                pinch.SliderValue = v;
            else if (go.GetComponent<Slider>() is Slider slider)
                slider.value = v;
            else
                return name + " is no slider";
            return $"{name} at {v.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        }

        public static string List()
        {
            var lines = new System.Text.StringBuilder("scene " + SceneManager.GetActiveScene().name);
            foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
                Describe(root.transform, 1, lines);
            return lines.ToString();
        }

        static void Describe(Transform t, int depth, System.Text.StringBuilder lines)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            string kinds = string.Join(", ", t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
            string text = t.GetComponent<TMP_Text>()?.text ?? t.GetComponent<Text>()?.text ?? t.GetComponent<TMP_InputField>()?.text;
            lines.Append('\n').Append(new string(' ', depth * 2)).Append(t.name);
            if (kinds.Length > 0)
                lines.Append(" [").Append(kinds).Append(']');
            if (!string.IsNullOrEmpty(text))
                lines.Append(" \"").Append(text).Append('"');
            foreach (Transform child in t)
                Describe(child, depth + 1, lines);
        }
    }
}
