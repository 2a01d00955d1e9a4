/*
 * Turns each typed line into simulated input on the running scene. Run hands the line to Command
 * through Engine.Guard. Command splits the line into a verb, a first argument and the remainder,
 * then sends them to a static helper, and Say writes that helper's reply with a "> " prefix. Most
 * helpers locate their object through Find, which looks only at active objects. The only instance
 * state is the wait timer: "wait" sets it, FrameDone counts it down by each frame's time, and Busy
 * reports it, so the frame loop can hold back the next command until it runs out.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Photon.Pun;

namespace Start
{
    // The device stand-in: typed commands in place of the headset.
    //   press NAME | type NAME TEXT | set NAME VALUE | key KEYCODE | say WORD | wait SECONDS | ls | quit
    //   head X Y Z [YAW] | hand LEFT|RIGHT X Y Z | hand LEFT|RIGHT off | move NAME X Y Z [YAW] | drag NAME TARGET
    //   look NAME | touch X Y | touch up | hand LEFT|RIGHT curl T I M R P [PINCH] | plane Y
    //   controller LEFT|RIGHT stick X Y | controller LEFT|RIGHT X|Y|A|B|trigger|grip [VALUE] | controller LEFT|RIGHT off
    //   mouse X Y | mouse down|up [right] | key KEYCODE [SECONDS]
    //   remote join NICK | remote leave NICK | remote room NAME MASTER SCENE | remote instantiate NICK PREFAB [X Y Z]
    //   remote rpc NICK OBJECT METHOD ARGS... | remote talk NICK on|off | remote sent
    public class Device
    {
        /// <summary>
        /// Every reply goes here, one line per Say, prefixed "&gt; "; a reply that holds newlines,
        /// such as ls or remote sent, continues on further lines without the prefix.
        /// </summary>
        readonly TextWriter output;
        /// <summary>
        /// Seconds left before the next command may run. FrameDone never clamps it, so it goes
        /// negative, and Busy only tests for a value above zero. For example, wait 0.5 with frames
        /// of 1/30 s keeps Busy true for about fifteen frames.
        /// </summary>
        float waiting;

        public Device(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>
        /// Set by the quit command and never cleared; the frame loop stops on it.
        /// </summary>
        public bool Quit { get; private set; }

        public bool Busy
        {
            get { return waiting > 0f; }
        }

        /// <summary>
        /// Subtracts on every frame whether or not a wait is running. A later wait command
        /// overwrites the remainder instead of adding to it.
        /// </summary>
        public void FrameDone(float dt)
        {
            waiting -= dt;
        }

        public void Run(string line)
        {
            Engine.Guard(() => Command(line));
        }

        void Command(string line)
        {
            // Splits into at most three parts, so the third keeps its inner spaces: "type Name
            // hello world" gives "type", "Name" and "hello world". Runs of spaces between the
            // first two words are dropped as empty entries.
            string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank or all-space line does nothing and gets no reply.
            if (parts.Length == 0)
                return;
            // arg is null when only the verb was typed, and rest is empty when there is no third
            // part; the helpers test for both.
            string arg = parts.Length > 1 ? parts[1] : null;
            string rest = parts.Length > 2 ? parts[2] : "";
            // Only the verb is lowered, so "PRESS" works, while names and remote subcommands keep
            // their case and must match exactly.
            switch (parts[0].ToLowerInvariant())
            {
                case "press":
                    // Takes everything after the five-letter verb, so a name with spaces such as
                    // "press Start Button" looks up "Start Button"; arg alone would give only
                    // "Start".
                    Say(Press(line.Trim().Substring(5).Trim()));
                    break;
                case "type":
                    // The field name must be a single word; the text may hold spaces.
                    Say(Type(arg, rest));
                    break;
                case "set":
                    Say(Set(arg, rest));
                    break;
                case "head":
                    // Everything after the four-letter verb is read as numbers, so the yaw rides
                    // along with the position.
                    Say(Head(line.Trim().Substring(4)));
                    break;
                case "hand":
                    Say(Hand(arg, rest));
                    break;
                case "drag":
                    // The dragged object's name is one word; the target name may contain spaces.
                    Say(Drag(arg, rest.Trim()));
                    break;
                case "look":
                    Say(Look(arg));
                    break;
                case "key":
                    // Parses the key name without regard to case, so "space" and "Space" give the
                    // same KeyCode.
                    if (Enum.TryParse(arg, true, out KeyCode key))
                    {
                        // An optional number after the key is passed as the seconds; a missing or
                        // unreadable one becomes 0.
                        Engine.PressKey(key, float.IsNaN(Number(rest)) ? 0f : Number(rest));
                        Say("key " + key);
                    }
                    else
                    {
                        Say("no such key: " + arg);
                    }
                    break;
                case "say":
                    // The keyword is the whole line after "say", spaces included; the reply
                    // reports how many handlers RaiseSpeechKeyword counted.
                    string word = line.Trim().Substring(3).Trim();
                    int heard = ((MixedRealityInputSystem)CoreServices.InputSystem).RaiseSpeechKeyword(word);
                    Say($"said \"{word}\" ({heard} listening)");
                    break;
                case "wait":
                    // Parsed with the invariant culture, so "0.5" works whatever the machine
                    // locale. A missing or unreadable value waits 1 s.
                    float seconds = float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s) ? s : 1f;
                    waiting = seconds;
                    Say($"waiting {seconds} s");
                    break;
                case "pause":
                    // Same parsing and the same 1 s default as wait, but the seconds go to
                    // Engine.Pause instead of the device's own timer.
                    float away = float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float p) ? p : 1f;
                    Engine.Pause(away);
                    Say($"in the background for {away} s");
                    break;
                case "drop":
                    PhotonStandIn.Drop();
                    Say("the Photon connection drops");
                    break;
                case "move":
                    Say(Move(arg, rest));
                    break;
                case "touch":
                    Say(Touch(arg, rest));
                    break;
                case "controller":
                    Say(Controller(arg, rest));
                    break;
                case "mouse":
                    Say(Mouse(arg, rest));
                    break;
                case "plane":
                    // A readable height is passed to ARPlaneManager.Detect, and the reply gives
                    // its returned count; without one, the usage is printed.
                    Say(float.IsNaN(Number(arg)) ? "plane Y" : $"plane at {arg} found by {UnityEngine.XR.ARFoundation.ARPlaneManager.Detect(Number(arg))} plane managers");
                    break;
                case "ls":
                    Say(List());
                    break;
                case "remote":
                    // Remote indexes its words without checking how many were typed, so a short
                    // remote command throws; the catch replies with the exception's message, and
                    // the frame loop carries on.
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
                    // Only sets the flag; the loop ends after the frame in progress.
                    Quit = true;
                    Say("quit");
                    break;
                default:
                    // Printed for any verb not matched above.
                    Say("commands: press NAME | type NAME TEXT | set NAME VALUE | key KEYCODE | say WORD | head X Y Z [YAW] | hand LEFT|RIGHT X Y Z|off | move NAME X Y Z [YAW] | drag NAME TARGET | look NAME | touch X Y | touch up | controller LEFT|RIGHT stick X Y|BUTTON [VALUE]|off | mouse X Y|down|up [right] | plane Y | wait SECONDS | pause SECONDS | drop | ls | quit | remote ...");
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
            // command is compared exactly, so "remote Join" falls to the usage text.
            string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (command)
            {
                case "join":
                    // words[0] is the nickname; the reply carries whatever PhotonStandIn.Join
                    // returns.
                    return "joined " + PhotonStandIn.Join(words[0]);
                case "leave":
                    PhotonStandIn.Leave(words[0]);
                    return words[0] + " left";
                case "room":
                    // A scene name is optional and may span words, joined back with single spaces;
                    // without one, the room's scene is "Lobby".
                    PhotonStandIn.CreateRemoteRoom(words[0], words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : "Lobby");
                    return $"room {words[0]} opened by {words[1]}";
                case "instantiate":
                    // Only numbers after NICK and PREFAB count, with unreadable words dropped.
                    // Exactly three place the copy; any other count puts it at the origin, so
                    // "remote instantiate Ann Cube 1 2" spawns at (0,0,0).
                    float[] at = Numbers(string.Join(" ", words.Skip(2)));
                    GameObject copy = PhotonStandIn.Instantiate(words[0], words[1], at.Length == 3 ? new Vector3(at[0], at[1], at[2]) : Vector3.zero, Quaternion.identity);
                    // A null from Instantiate is reported as an unknown prefab name.
                    return copy == null ? "no prefab " + words[1] : $"{words[0]} instantiated {copy.name}";
                case "talk":
                    // Any word other than "on" silences the player; the reply reports the count
                    // that VoiceStandIn.Talk returns.
                    return $"{words[0]} {(words[1] == "on" ? "talks" : "is silent")} ({VoiceStandIn.Talk(words[0], words[1] == "on")} speakers)";
                case "rpc":
                    // The sender's own copy of an object of that name first, as its RPC names its view.
                    GameObject target = Engine.SceneObjects().FirstOrDefault(g => g.name == words[1] && g.activeInHierarchy && g.GetComponent<PhotonView>()?.Owner?.NickName == words[0])
                        ?? Find(words[1]);
                    // Covers both a missing object and an object without a PhotonView.
                    PhotonView view = target?.GetComponent<PhotonView>();
                    if (view == null)
                        return "no photon view on " + words[1];
                    // Arguments start at the fourth word, and each becomes a typed value through
                    // Argument. Words were split on spaces first, so a quoted text cannot contain
                    // a space.
                    PhotonStandIn.Rpc(words[0], view, words[2], words.Skip(3).Select(Argument).ToArray());
                    return $"{words[0]} sent {words[2]} to {words[1]}";
                case "sent":
                    // Returns every RPC recorded so far, one per line; the text is empty when none
                    // were recorded.
                    return string.Join("\n", PhotonStandIn.Sent);
                default:
                    return "remote join NICK | remote leave NICK | remote room NAME MASTER SCENE | remote instantiate NICK PREFAB [X Y Z] | remote rpc NICK OBJECT METHOD ARGS... | remote talk NICK on|off | remote sent";
            }
        }

        // An RPC argument as typed: a number, true/false, @NICK for a player, (x,y,z) for a vector,
        // (x,y,z,w) for a rotation, [a,b] for a string array, "..." for text as typed, else text.
        static object Argument(string word)
        {
            // Tested first, so a quoted "5" stays the text 5 and is not read as a number.
            // Requiring a length above 1 keeps a lone quote mark as plain text.
            if (word.Length > 1 && word.StartsWith("\"") && word.EndsWith("\""))
                return word.Substring(1, word.Length - 2);
            // Integers are tried before floats, so "3" gives an int and "3.5" a float, and the RPC
            // receives the matching type.
            if (int.TryParse(word, out int i))
                return i;
            if (float.TryParse(word, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f))
                return f;
            // Case-insensitive, so "True" and "false" both become booleans.
            if (bool.TryParse(word, out bool b))
                return b;
            // First throws when no player in the current room has that nickname; the catch around
            // remote reports the message.
            if (word.StartsWith("@"))
                return PhotonNetwork.CurrentRoom.Players.Values.First(p => p.NickName == word.Substring(1));
            if (word.StartsWith("(") && word.EndsWith(")"))
            {
                // Strips every bracket at the ends and turns commas into spaces before parsing.
                // Four numbers make a Quaternion and three a Vector3, so "(0,0,0,1)" is the
                // identity rotation and "(1,2,3)" a position; fewer than three throw.
                float[] v = Numbers(word.Trim('(', ')').Replace(',', ' '));
                return v.Length == 4 ? (object)new Quaternion(v[0], v[1], v[2], v[3]) : new Vector3(v[0], v[1], v[2]);
            }
            if (word.StartsWith("[") && word.EndsWith("]"))
                return word.Trim('[', ']').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Anything left over is passed as the word itself.
            return word;
        }

        // The active object of that name, or else the button labelled so.
        public static GameObject Find(string name)
        {
            // Three passes over the scene objects, each taking the first match in
            // Engine.SceneObjects order and comparing exactly. The first pass matches the object
            // name, the second a ButtonConfigHelper label, and the third an Interactable or Button
            // with any active TMP_Text at or below it showing that text. An object named exactly
            // so wins over a labelled button. The result is null when nothing matches.
            return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy)
                ?? Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.GetComponent<ButtonConfigHelper>()?.MainLabelText == name)
                ?? Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && (g.GetComponent<Interactable>() != null || g.GetComponent<Button>() != null) && g.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name));
        }

        // Presses what a finger would: a button, an MRTK interactable or pressable button, a toggle,
        // or clicks the pointer on an object that handles pointer events.
        public static string Press(string name)
        {
            // A null name skips the search; every helper below uses this same guard.
            GameObject go = name == null ? null : Find(name);
            // The immediate-mode GUI is tried only when no scene object matched, so a scene object
            // always wins over a GUI control of the same name.
            if (go == null && GUIStandIn.Shows(name))
            {
                GUIStandIn.Click(name);
                return "pressed " + name;
            }
            if (go == null)
                return "nothing active named " + name;
            // The component kinds are checked in this fixed order and only the first found is
            // used; an object with both an Interactable and a Button is pressed only as an
            // Interactable.
            if (go.GetComponent<Interactable>() is Interactable interactable)
            {
                // Refuses when either the Interactable's own IsEnabled flag or the component
                // itself is off.
                if (!interactable.IsEnabled || !interactable.enabled)
                    return name + " is disabled";
                ((MixedRealityInputSystem)CoreServices.InputSystem).RaisePointerClicked(go);
                // Raises a pointer click through the input system, then fires the Interactable's
                // click, so handlers of both kinds see the press.
                interactable.TriggerOnClick();
            }
            else if (go.GetComponent<PressableButton>() is PressableButton pressable)
            {
                pressable.Press();
            }
            else if (go.GetComponent<Button>() is Button button)
            {
                // Checks IsInteractable before calling, so a disabled Button or one blocked by a
                // CanvasGroup gives a reply and fires no onClick.
                if (!button.IsInteractable())
                    return name + " is not interactable";
                button.onClick.Invoke();
            }
            else if (go.GetComponent<ManipulationHandler>() is ManipulationHandler handler)
            {
                // Start and end share one event and nothing moves between them, so listeners see a
                // grab and an immediate release in place.
                var grab = new ManipulationEventData { ManipulationSource = go };
                handler.OnManipulationStarted.Invoke(grab);
                handler.OnManipulationEnded.Invoke(grab);
                return "grabbed and let go " + name;
            }
            else if (go.GetComponents<MonoBehaviour>().Any(m => m is IMixedRealityPointerHandler))
            {
                ((MixedRealityInputSystem)CoreServices.InputSystem).RaisePointerClicked(go);
                // Reached when some MonoBehaviour implements IMixedRealityPointerHandler, after a
                // pointer click was raised on the object.
                return "clicked " + name;
            }
            else if (go.GetComponents<MonoBehaviour>().OfType<UnityEngine.EventSystems.IPointerDownHandler>().FirstOrDefault() is UnityEngine.EventSystems.IPointerDownHandler down)
            {
                // Calls OnPointerDown on the first such component only, with fresh event data for
                // the current EventSystem.
                down.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                return "clicked " + name;
            }
            else if (go.GetComponent<Toggle>() is Toggle toggle)
            {
                // Flips the toggle; assigning isOn also fires its onValueChanged, as Unity's
                // Toggle does.
                toggle.isOn = !toggle.isOn;
                return $"{name} is {(toggle.isOn ? "on" : "off")}";
            }
            else
            {
                return name + " cannot be pressed";
            }
            // The shared reply for the Interactable, PressableButton and Button branches; every
            // other branch has already returned its own reply.
            return "pressed " + name;
        }

        // Turns the gaze onto the object of that name, or away from everything.
        public static string Look(string name)
        {
            // An unknown name gives null too, so focus is raised on nothing and the reply says so.
            GameObject seen = name == null ? null : Find(name);
            ((MixedRealityInputSystem)CoreServices.InputSystem).RaiseFocus(seen);
            return seen == null ? "looking at nothing" : "looking at " + name;
        }

        // Grabs what a hand can take, carries it onto the target's place and lets go there.
        public static string Drag(string name, string target)
        {
            GameObject go = name == null ? null : Find(name);
            GameObject to = string.IsNullOrEmpty(target) ? null : Find(target);
            // The reply names whichever object was missing, the dragged one first.
            if (go == null || to == null)
                return "nothing active named " + (go == null ? name : target);
            ObjectManipulator manipulator = go.GetComponent<ObjectManipulator>();
            // Only an enabled ObjectManipulator can be dragged; a ManipulationHandler alone is not
            // enough here.
            if (manipulator == null || !manipulator.enabled)
                return name + " cannot be grabbed";
            var grab = new ManipulationEventData { ManipulationSource = go };
            manipulator.OnManipulationStarted.Invoke(grab);
            // Only the world position is copied from the target; rotation and scale stay as they
            // were.
            go.transform.position = to.transform.position;
            manipulator.OnManipulationEnded.Invoke(grab);
            return $"dragged {name} onto {target}";
        }

        /// <summary>
        /// Puts the whole text into a TMP or legacy UI input field and fires onEndEdit with it, as
        /// if editing had been confirmed.
        /// </summary>
        public static string Type(string name, string text)
        {
            GameObject go = name == null ? null : Find(name);
            if (go == null)
                return "nothing active named " + name;
            if (go.GetComponent<TMP_InputField>() is TMP_InputField tmp)
            {
                // The TMP field is selected before its text changes; the legacy field below is set
                // without selecting.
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

        // Moves a slider (UI, or pinch, which is let go after) or picks a dropdown's option.
        public static string Set(string name, string value)
        {
            GameObject go = name == null ? null : Find(name);
            if (go == null)
                return "nothing active named " + name;
            // Invariant-culture parse. Dropdowns take the value truncated to an int, so 2.9 picks
            // option 2.
            float v = Number(value);
            if (float.IsNaN(v))
                return "set NAME VALUE: no value";
            // UnityEngine.UI.Slider clamps the value to its range, so the reply may show a number
            // the slider did not keep.
            if (go.GetComponent<Slider>() is Slider slider)
                slider.value = v;
            else if (go.GetComponent<PinchSlider>() is PinchSlider pinch)
            {
                pinch.SliderValue = v;
                // Fires the end of interaction with old and new value both v, so listeners that
                // act on release see the final value.
                pinch.OnInteractionEnded.Invoke(new SliderEventData(v, v));
            }
            else if (go.GetComponent<Dropdown>() is Dropdown dropdown)
                dropdown.value = (int)v;
            else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown tmpDropdown)
                tmpDropdown.value = (int)v;
            else
                return name + " takes no value";
            // The reply shows the parsed number in invariant form.
            return $"{name} set to {v.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        }

        // A hand holding the object takes it to a world position, turned to YAW degrees if given.
        public static string Move(string name, string xyz)
        {
            GameObject go = name == null ? null : Find(name);
            // Unreadable words are dropped, so "move Box 1 a 2 3" still reads three numbers.
            float[] v = Numbers(xyz);
            // Needs three numbers, or four with a yaw; five or more is refused.
            if (go == null || v.Length < 3 || v.Length > 4)
                return "move NAME X Y Z [YAW]: nothing active named " + name + " or no position";
            go.transform.position = new Vector3(v[0], v[1], v[2]);
            if (v.Length == 4)
                go.transform.rotation = Quaternion.Euler(0f, v[3], 0f);
            return $"moved {name} to {go.transform.position}";
        }

        // The finger on the screen (pixels from the bottom left): down or moved to X Y, or up.
        public static string Touch(string x, string y)
        {
            if (x == "up")
            {
                // Lifting the finger also resets the touch position to (0,0).
                Input.SetTouch(Vector2.zero, false);
                return "finger up";
            }
            // arg and rest must each be one number, so "touch 10 20 30" fails because rest is "20
            // 30".
            if (float.IsNaN(Number(x)) || float.IsNaN(Number(y)))
                return "touch X Y | touch up";
            Input.SetTouch(new Vector2(Number(x), Number(y)), true);
            return $"finger at {x} {y}";
        }

        static Handedness Side(string side)
        {
            // Any value other than "left", in any case, including null, means the right hand.
            return string.Equals(side, "left", StringComparison.OrdinalIgnoreCase) ? Handedness.Left : Handedness.Right;
        }

        /// <summary>
        /// Parallel to paths. Indices 0 and 1 work on both hands, 2 and 3 (x, y) only on the left,
        /// and 4 and 5 (a, b) only on the right; a and x, like b and y, share an Input System path.
        /// </summary>
        static readonly string[] buttons = { "trigger", "grip", "x", "y", "a", "b" };
        static readonly string[] paths = { "trigger", "grip", "primaryButton", "secondaryButton", "primaryButton", "secondaryButton" };

        // A Quest controller: its stick held at X Y, a button pressed for a frame or held at a value
        // (0 lets it go), or the controller put down. The MRTK and the Input System both see it.
        public static string Controller(string side, string rest)
        {
            Handedness hand = Side(side);
            var input = (MixedRealityInputSystem)CoreServices.InputSystem;
            string[] w = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // An empty rest leaves control empty, which reaches the usage reply.
            string control = w.Length > 0 ? w[0].ToLowerInvariant() : "";
            float[] v = Numbers(w.Length > 1 ? w[1] : "");
            // The doubled braces are literal, so the left hand gives "<XRController>{LeftHand}/".
            string path = $"<XRController>{{{hand}Hand}}/";
            int index = Array.IndexOf(buttons, control);
            // Checked before any number parsing, so extra words after "off" are ignored.
            if (control == "off")
            {
                input.RemoveController(hand);
                return hand + " controller put down";
            }
            // The stick needs exactly two numbers; it sets interaction 0 on the MRTK side and
            // primary2DAxis on the Input System side.
            if (control == "stick" && v.Length == 2)
            {
                input.Controller(hand).Interactions[0].Vector2Data = new Vector2(v[0], v[1]);
                UnityEngine.InputSystem.InputAction.Feed(path + "primary2DAxis", new Vector2(v[0], v[1]));
                return $"{hand} stick at {v[0]} {v[1]}";
            }
            // Rejects unknown controls and face buttons on the wrong hand. "left a" gives index 4:
            // index < 4 is false while the hand is left, so the two differ and the command is
            // refused; "left x" gives 2, true on both sides, and is accepted.
            if (index < 0 || (index >= 2 && (index < 4) != (hand == Handedness.Left)))
                return "controller LEFT|RIGHT stick X Y | controller LEFT|RIGHT trigger|grip|X|Y (left)|A|B (right) [VALUE] | controller LEFT|RIGHT off";
            // Trigger maps to interaction 1 and grip to 2, while face buttons use 3 + index % 2: x
            // (2) and a (4) give 3, y (3) and b (5) give 4.
            MixedRealityInteractionMapping mapping = input.Controller(hand).Interactions[index < 2 ? index + 1 : 3 + index % 2];
            if (v.Length == 0)
            {
                // Without a value, the button is pressed and released within this one command: 1
                // then 0 go to the Input System.
                mapping.Press();
                UnityEngine.InputSystem.InputAction.Feed(path + paths[index], 1f);
                UnityEngine.InputSystem.InputAction.Feed(path + paths[index], 0f);
                return $"{hand} {control} pressed";
            }
            // Above 0.5 counts as held, so 0.5 itself reads as released while FloatData keeps the
            // exact value.
            mapping.BoolData = v[0] > 0.5f;
            mapping.FloatData = v[0];
            UnityEngine.InputSystem.InputAction.Feed(path + paths[index], v[0]);
            return $"{hand} {control} at {v[0]}";
        }

        // The mouse moves to a screen point (pixels from the bottom left), or a button goes down or up.
        public static string Mouse(string what, string rest)
        {
            // Only the word "right" chooses button 1; any other rest, including a Y coordinate,
            // leaves 0.
            int button = rest.Trim() == "right" ? 1 : 0;
            if (what == "down" || what == "up")
            {
                Input.SetMouseButton(button, what == "down");
                return $"mouse {(button == 1 ? "right" : "left")} {what}";
            }
            // Both coordinates must be single numbers, so a third word makes rest unreadable.
            if (float.IsNaN(Number(what)) || float.IsNaN(Number(rest)))
                return "mouse X Y | mouse down|up [right]";
            // The position is given with z = 0.
            Input.SetMouse(new Vector3(Number(what), Number(rest), 0f));
            return $"mouse at {what} {rest}";
        }

        // The tracked headset moves to a point within the playspace and turns to a heading there.
        public static string Head(string values)
        {
            float[] v = Numbers(values);
            // Fewer than three numbers, or no camera tagged MainCamera, gives the usage reply.
            if (v.Length < 3 || Camera.main == null)
                return "head X Y Z [YAW]";
            // Local to the camera's parent, so the point is within the playspace rather than in
            // world space.
            Camera.main.transform.localPosition = new Vector3(v[0], v[1], v[2]);
            // Without a yaw, the heading resets to 0 instead of keeping the previous turn.
            Camera.main.transform.localRotation = Quaternion.Euler(0f, v.Length > 3 ? v[3] : 0f, 0f);
            // The reply reports the resulting world position, which differs from the input when
            // the playspace is moved.
            return "head at " + Camera.main.transform.position;
        }

        // A hand is held at a point, its fingers curled as given (pinch, thumb, index, middle, ring,
        // pinky, from 0 open to 1 closed), or let go.
        public static string Hand(string side, string values)
        {
            Handedness hand = Side(side);
            if (values.Trim() == "off")
            {
                // Passing null as the position stops tracking that hand.
                HandJointUtils.service.Track(hand, null);
                return hand + " hand off";
            }
            if (values.Trim().StartsWith("curl"))
            {
                // Whatever numbers follow "curl" are passed on as they are, with no check of their
                // count or range.
                float[] curls = Numbers(values.Trim().Substring(4));
                HandJointUtils.service.Curl(hand, curls);
                return $"{hand} fingers curled {string.Join(" ", curls)}";
            }
            float[] v = Numbers(values);
            // Needs at least three numbers; any beyond the third are ignored.
            if (v.Length < 3)
                return "hand LEFT|RIGHT X Y Z | hand LEFT|RIGHT off | hand LEFT|RIGHT curl T I M R P [PINCH]";
            HandJointUtils.service.Track(hand, new Vector3(v[0], v[1], v[2]));
            return $"{hand} hand at {new Vector3(v[0], v[1], v[2])}";
        }

        static float Number(string word)
        {
            // NaN stands for missing: null, empty and unreadable words all give it, and callers
            // test with float.IsNaN. The invariant culture means "1,5" is unreadable.
            return float.TryParse(word, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : float.NaN;
        }

        static float[] Numbers(string text)
        {
            // Unreadable words are dropped silently, so callers check the count they got rather
            // than expecting an error.
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).Where(f => !float.IsNaN(f)).ToArray();
        }

        public static string List()
        {
            // The first line names the active scene; each object follows on its own line.
            var lines = new System.Text.StringBuilder("scene " + SceneManager.GetActiveScene().name);
            // Only active top-level objects start a tree, at depth 1, so roots are indented by two
            // spaces.
            foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
                Describe(root.transform, 1, lines);
            return lines.ToString();
        }

        static void Describe(Transform t, int depth, System.Text.StringBuilder lines)
        {
            // An inactive object is left out together with everything under it.
            if (!t.gameObject.activeInHierarchy)
                return;
            // Every component type except Transform, by its short class name.
            string kinds = string.Join(", ", t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
            // Text is taken from the first of a TMP text, a UI Text, a TMP input field or a trail
            // summary. A TrailRenderer line reads like "12 points, RGBA(...), width 0.1".
            string text = t.GetComponent<TMP_Text>()?.text ?? t.GetComponent<Text>()?.text ?? t.GetComponent<TMP_InputField>()?.text
                ?? (t.GetComponent<TrailRenderer>() is TrailRenderer trail ? $"{trail.positionCount} points, {trail.startColor}, width {trail.startWidth}" : null);
            // Each level adds two spaces, so a child of a root starts with four.
            lines.Append('\n').Append(new string(' ', depth * 2)).Append(t.name);
            if (kinds.Length > 0)
                lines.Append(" [").Append(kinds).Append(']');
            if (!string.IsNullOrEmpty(text))
                lines.Append(" \"").Append(text).Append('"');
            // Children are visited in hierarchy order, depth first.
            foreach (Transform child in t)
                Describe(child, depth + 1, lines);
        }
    }
}
