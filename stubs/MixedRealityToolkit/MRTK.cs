// Stand-in for the Mixed Reality Toolkit (MRTK 2): buttons that raise their events when the
// device stand-in presses them, sliders it slides, the choice dialog, grid layout, solvers, hand
// joints, finger curls and controllers, the input system's handler registry, dwell and the
// non-native keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Microsoft.MixedReality.Toolkit
{
    public interface IMixedRealityService
    {
    }

    public interface IMixedRealityDataProvider : IMixedRealityService
    {
    }

    public class MixedRealityToolkitConfigurationProfile : ScriptableObject
    {
    }

    public class ExperimentalAttribute : Attribute
    {
    }

    public class MixedRealityToolkit : MonoBehaviour
    {
        static MixedRealityToolkit instance;

        public static MixedRealityToolkit Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("MixedRealityToolkit");
                    Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<MixedRealityToolkit>();
                }
                return instance;
            }
        }

        public MixedRealityToolkitConfigurationProfile ActiveProfile { get; set; }
    }

    // The rig's root in the scene; the main camera sits under it.
    public static class MixedRealityPlayspace
    {
        static GameObject playspace;

        public static Transform Transform
        {
            get
            {
                if (playspace == null)
                    playspace = GameObject.Find("MixedRealityPlayspace") ?? new GameObject("MixedRealityPlayspace");
                return playspace.transform;
            }
        }
    }

    public static class CoreServices
    {
        static readonly MixedRealityInputSystem inputSystem = new MixedRealityInputSystem();

        public static IMixedRealityInputSystem InputSystem { get { return inputSystem; } }

        public static T GetInputSystemDataProvider<T>() where T : IMixedRealityDataProvider
        {
            // Only the hand joint service is found here; every other provider type gives default,
            // unlike MRTK, which returns the registered data provider of that type.
            return typeof(T) == typeof(IMixedRealityHandJointService) ? (T)(object)HandJointUtils.service : default(T);
        }
    }
}

namespace Microsoft.MixedReality.Toolkit.Utilities
{
    public enum Handedness { None = 0, Left = 1, Right = 2, Both = 3, Other = 4, Any = 7 }

    public enum TrackedHandJoint { None, Wrist, Palm, ThumbTip, IndexKnuckle, IndexMiddleJoint, IndexTip, MiddleTip, RingTip, PinkyTip }

    public enum TrackedObjectType { Head, ControllerRay, HandJoint, CustomOverride }

    [Flags]
    public enum AxisFlags { XAxis = 1, YAxis = 2, ZAxis = 4 }

    public struct MixedRealityPose
    {
        public MixedRealityPose(Vector3 position, Quaternion rotation)
        {
            Position = position;
            Rotation = rotation;
        }

        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public Vector3 Forward { get { return Rotation * Vector3.forward; } }
        public Vector3 Up { get { return Rotation * Vector3.up; } }
    }

    public enum LayoutOrder { ColumnThenRow, RowThenColumn, Horizontal, Vertical }

    // Lays its active children out in a grid of cells when UpdateCollection is called.
    public class GridObjectCollection : MonoBehaviour
    {
        public int Rows { get; set; } = 3;
        public int Columns { get; set; } = 3;
        public float CellWidth { get; set; } = 0.2f;
        public float CellHeight { get; set; } = 0.2f;
        public LayoutOrder Layout { get; set; } = LayoutOrder.ColumnThenRow;
        public bool IgnoreInactiveTransforms { get; set; } = true;

        /// <summary>
        /// Cells start at the local origin and run right and down, with no centring and no curved
        /// surface types as in MRTK; for example the fifth active child (i = 4) with 3 columns in
        /// ColumnThenRow gets col 1, row 1, so it lands at (0.2, -0.2, 0).
        /// </summary>
        public void UpdateCollection()
        {
            int i = 0;
            foreach (Transform child in transform)
            {
                if (IgnoreInactiveTransforms && !child.gameObject.activeSelf)
                    continue;
                int col = Layout == LayoutOrder.RowThenColumn ? i / Math.Max(1, Rows) : i % Math.Max(1, Columns);
                int row = Layout == LayoutOrder.RowThenColumn ? i % Math.Max(1, Rows) : i / Math.Max(1, Columns);
                child.localPosition = new Vector3(col * CellWidth, -row * CellHeight, 0f);
                i++;
            }
        }

        public bool ContainsNode(Transform node, out int index)
        {
            index = 0;
            foreach (Transform child in transform)
            {
                if (child == node)
                    return true;
                index++;
            }
            index = -1;
            return false;
        }
    }
}

namespace Microsoft.MixedReality.Toolkit.Utilities
{
    using Microsoft.MixedReality.Toolkit.Input;

    // Finger curls in 0 (open) to 1 (closed) of the tracked hands; no hand is tracked unless the
    // device stand-in sets one.
    public static class HandPoseUtils
    {
        internal static readonly Dictionary<(string, Handedness), float> curls = new Dictionary<(string, Handedness), float>();

        static float Curl(string finger, Handedness hand)
        {
            foreach (var c in curls)
                if (c.Key.Item1 == finger && (c.Key.Item2 & hand) != 0 && HandJointUtils.service.IsHandTracked(c.Key.Item2))
                    return c.Value;
            return 0f;
        }

        public static float ThumbFingerCurl(Handedness hand) { return Curl("thumb", hand); }
        public static float IndexFingerCurl(Handedness hand) { return Curl("index", hand); }
        public static float MiddleFingerCurl(Handedness hand) { return Curl("middle", hand); }
        public static float RingFingerCurl(Handedness hand) { return Curl("ring", hand); }
        public static float PinkyFingerCurl(Handedness hand) { return Curl("pinky", hand); }
        public static float CalculateIndexPinch(Handedness hand) { return Curl("pinch", hand); }
    }

    public static class HandJointUtils
    {
        public static readonly HandJointService service = new HandJointService();

        public static bool TryGetJointPose(TrackedHandJoint joint, Handedness handedness, out MixedRealityPose pose)
        {
            foreach (var p in service.poses)
                if (p.Key.Item1 == joint && (p.Key.Item2 & handedness) != 0)
                {
                    pose = p.Value;
                    return true;
                }
            pose = new MixedRealityPose(Vector3.zero, Quaternion.identity);
            return false;
        }
    }
}

namespace Microsoft.MixedReality.Toolkit.Utilities.Solvers
{
    // Keeps the object at its tracked target (the main camera, the tracked hand's palm or the
    // override transform).
    public class SolverHandler : MonoBehaviour
    {
        public TrackedObjectType TrackedTargetType { get; set; } = TrackedObjectType.Head;
        public Handedness TrackedHandedness { get; set; } = Handedness.Both;
        public Transform TransformOverride { get; set; }
        public Vector3 AdditionalOffset { get; set; }
        public bool UpdateSolvers { get; set; } = true;

        public Transform TransformTarget
        {
            get
            {
                if (TrackedTargetType == TrackedObjectType.HandJoint)
                    return HandJointUtils.service.IsHandTracked(TrackedHandedness) ? HandJointUtils.service.RequestJointTransform(TrackedHandJoint.Palm, TrackedHandedness) : null;
                // ControllerRay falls through to the main camera here, unlike MRTK, which follows
                // the controller's pointer.
                return TrackedTargetType == TrackedObjectType.CustomOverride ? TransformOverride : Camera.main?.transform;
            }
        }

        /// <summary>
        /// Only copies the target's position plus the rotated offset each frame, with no smoothing
        /// and no rotation; an attached Follow or Orbital adds nothing, unlike MRTK, where the
        /// solvers work out the pose.
        /// </summary>
        void LateUpdate()
        {
            Transform target = TransformTarget;
            if (UpdateSolvers && target != null)
                transform.position = target.position + target.rotation * AdditionalOffset;
        }
    }

    public class Solver : MonoBehaviour
    {
        public SolverHandler SolverHandler { get { return GetComponent<SolverHandler>(); } }
    }

    public class Follow : Solver
    {
    }

    // Activates while a hand is tracked (the stand-in's hands count as palm up).
    public class HandConstraintPalmUp : Solver
    {
        bool active;

        public UnityEvent OnHandActivate { get; set; } = new UnityEvent();
        public UnityEvent OnHandDeactivate { get; set; } = new UnityEvent();

        void Update()
        {
            // Any tracked hand activates it whichever way its palm faces, unlike MRTK, which also
            // needs the palm turned toward the camera.
            bool tracked = HandJointUtils.service.IsHandTracked(Handedness.Any);
            if (tracked == active)
                return;
            active = tracked;
            (active ? OnHandActivate : OnHandDeactivate).Invoke();
        }
    }

    public class Orbital : Solver
    {
    }
}

namespace Microsoft.MixedReality.Toolkit.Input
{
    public interface IMixedRealityEventSystem
    {
    }

    public interface IMixedRealityInputSystem : IMixedRealityEventSystem
    {
        void Enable();
        void Disable();
        void RegisterHandler<T>(UnityEngine.EventSystems.IEventSystemHandler handler);
        void UnregisterHandler<T>(UnityEngine.EventSystems.IEventSystemHandler handler);
        IEnumerable<IMixedRealityInputSource> DetectedInputSources { get; }
        IEnumerable<IMixedRealityController> DetectedControllers { get; }
    }

    // Keeps the registered handlers; the device stand-in's input reaches them through it.
    public class MixedRealityInputSystem : IMixedRealityInputSystem
    {
        internal readonly List<object> handlers = new List<object>();

        public bool IsEnabled { get; private set; } = true;

        public void Enable()
        {
            IsEnabled = true;
        }

        public void Disable()
        {
            IsEnabled = false;
        }

        /// <summary>
        /// The type argument is ignored: a handler is stored once and then hears every event raised
        /// through this registry for any interface it implements, unlike MRTK, which registers it
        /// per handler type.
        /// </summary>
        public void RegisterHandler<T>(UnityEngine.EventSystems.IEventSystemHandler handler)
        {
            if (!handlers.Contains(handler))
                handlers.Add(handler);
        }

        public void UnregisterHandler<T>(UnityEngine.EventSystems.IEventSystemHandler handler)
        {
            handlers.Remove(handler);
        }

        readonly Dictionary<Handedness, BaseController> controllers = new Dictionary<Handedness, BaseController>();
        readonly GenericPointer gaze = new GenericPointer("Gaze Pointer");

        // The gaze, whose pointer is on what `look` looked at, and each tracked hand with its ray.
        public IEnumerable<IMixedRealityInputSource> DetectedInputSources
        {
            get { return new IMixedRealityInputSource[] { new BaseGenericInputSource(InputSourceType.Head, gaze) }.Concat(HandJointUtils.service.Sources()); }
        }

        public IEnumerable<IMixedRealityController> DetectedControllers
        {
            get { return controllers.Values.ToArray(); }
        }

        // Stand-in only: the device stand-in's controller of that hand, picked up if it was not held.
        public BaseController Controller(Handedness hand)
        {
            if (!controllers.TryGetValue(hand, out BaseController controller))
                controllers[hand] = controller = new BaseController(hand);
            return controller;
        }

        public void RemoveController(Handedness hand)
        {
            controllers.Remove(hand);
        }

        internal void RaiseHandJoints(Handedness hand, IDictionary<TrackedHandJoint, MixedRealityPose> joints)
        {
            var e = new InputEventData<IDictionary<TrackedHandJoint, MixedRealityPose>> { Handedness = hand, InputData = joints };
            foreach (IMixedRealityHandJointHandler h in handlers.OfType<IMixedRealityHandJointHandler>().ToArray())
                h.OnHandJointsUpdated(e);
        }

        // Stand-in only: a keyword said to the device stand-in; returns how many handlers heard it.
        public int RaiseSpeechKeyword(string keyword)
        {
            IMixedRealitySpeechHandler[] heard = handlers.OfType<IMixedRealitySpeechHandler>().ToArray();
            foreach (IMixedRealitySpeechHandler h in heard)
                h.OnSpeechKeywordRecognized(new SpeechEventData { Command = new SpeechCommands(keyword) });
            return heard.Length;
        }

        GameObject focused;

        // Stand-in only: the gaze of the device stand-in moves onto target; focus leaves the
        // object it was on and enters target, each heard by the focus handlers up its parents.
        public void RaiseFocus(GameObject target)
        {
            if (focused == target)
                return;
            if (focused != null)
                foreach (IMixedRealityFocusHandler h in focused.GetComponentsInParent<IMixedRealityFocusHandler>())
                    h.OnFocusExit(new FocusEventData());
            focused = target;
            gaze.Details = new Microsoft.MixedReality.Toolkit.Physics.FocusDetails { Object = target, Point = target != null ? target.transform.position : Vector3.zero };
            if (target != null)
                foreach (IMixedRealityFocusHandler h in target.GetComponentsInParent<IMixedRealityFocusHandler>())
                    h.OnFocusEnter(new FocusEventData());
        }

        // Stand-in only: a pointer click from the device stand-in, on the target if one is given;
        // the global handlers and the target's own hear it.
        public void RaisePointerClicked(GameObject target = null)
        {
            var e = new MixedRealityPointerEventData { Pointer = new HandRayPointer(target) };
            // Only the target's own components hear the click, not its parents, unlike MRTK, which
            // passes pointer events up the focused object's hierarchy.
            IEnumerable<IMixedRealityPointerHandler> own = target == null ? new IMixedRealityPointerHandler[0] : target.GetComponents<MonoBehaviour>().OfType<IMixedRealityPointerHandler>();
            foreach (IMixedRealityPointerHandler h in handlers.OfType<IMixedRealityPointerHandler>().Concat(own).ToArray())
            {
                h.OnPointerDown(e);
                h.OnPointerUp(e);
                h.OnPointerClicked(e);
            }
        }
    }

    public struct SpeechCommands
    {
        public SpeechCommands(string keyword)
        {
            Keyword = keyword;
        }

        public string Keyword { get; private set; }
    }

    public class SpeechEventData : BaseInputEventData
    {
        public SpeechCommands Command { get; set; }
    }

    public interface IMixedRealitySpeechHandler : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnSpeechKeywordRecognized(SpeechEventData eventData);
    }

    public class NearInteractionTouchableUnityUI : MonoBehaviour
    {
    }

    public class NearInteractionGrabbable : MonoBehaviour
    {
    }

    public class CursorContextInfo : MonoBehaviour
    {
    }

    public class BaseInputEventData : UnityEngine.EventSystems.BaseEventData
    {
        public Handedness Handedness { get; set; }
        public bool used { get; private set; }
        public void Use() { used = true; }
    }

    public class InputEventData : BaseInputEventData
    {
    }

    public class InputEventData<T> : InputEventData
    {
        public T InputData { get; set; }
    }

    public interface IMixedRealityHandJointHandler : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnHandJointsUpdated(InputEventData<IDictionary<TrackedHandJoint, MixedRealityPose>> eventData);
    }

    public enum InputSourceType { Other, Hand, Controller, Head, Eyes, Voice }

    public interface IMixedRealityInputSource
    {
        InputSourceType SourceType { get; }
        IMixedRealityPointer[] Pointers { get; }
    }

    public class BaseGenericInputSource : IMixedRealityInputSource
    {
        public BaseGenericInputSource(InputSourceType sourceType, params IMixedRealityPointer[] pointers)
        {
            SourceType = sourceType;
            Pointers = pointers;
        }

        public InputSourceType SourceType { get; private set; }
        public IMixedRealityPointer[] Pointers { get; private set; }
    }

    public enum DeviceInputType { None, ThumbStick, Trigger, GripPress, ButtonPress }

    // One control of a controller: a stick's Vector2Data, a trigger's FloatData, a button's
    // BoolData (pressed for one frame or held).
    public class MixedRealityInteractionMapping
    {
        bool pressed;
        int pressFrame = -1;

        public MixedRealityInteractionMapping(string description, DeviceInputType inputType)
        {
            Description = description;
            InputType = inputType;
        }

        public string Description { get; private set; }
        public DeviceInputType InputType { get; private set; }
        public Vector2 Vector2Data { get; set; }
        public float FloatData { get; set; }

        public bool BoolData
        {
            get { return pressed && (pressFrame < 0 || UnityStandIn.Engine.FrameCount <= pressFrame + 1); }
            set { pressed = value; pressFrame = -1; }
        }

        // Stand-in only: the button is down during the next frame only.
        public void Press()
        {
            pressed = true;
            pressFrame = UnityStandIn.Engine.FrameCount;
        }
    }

    public interface IMixedRealityController
    {
        Handedness ControllerHandedness { get; }
        MixedRealityInteractionMapping[] Interactions { get; }
    }

    // A Quest touch controller: its stick, trigger, grip and two face buttons (A and B on the
    // right, X and Y on the left).
    public class BaseController : IMixedRealityController
    {
        public BaseController(Handedness handedness)
        {
            ControllerHandedness = handedness;
            bool left = handedness == Handedness.Left;
            Interactions = new[]
            {
                new MixedRealityInteractionMapping("Thumbstick", DeviceInputType.ThumbStick),
                new MixedRealityInteractionMapping("Trigger", DeviceInputType.Trigger),
                new MixedRealityInteractionMapping("Grip Press", DeviceInputType.GripPress),
                new MixedRealityInteractionMapping(left ? "Button.Three Press" : "Button.One Press", DeviceInputType.ButtonPress),
                new MixedRealityInteractionMapping(left ? "Button.Four Press" : "Button.Two Press", DeviceInputType.ButtonPress)
            };
        }

        public Handedness ControllerHandedness { get; private set; }
        public MixedRealityInteractionMapping[] Interactions { get; private set; }
    }

    public class MixedRealityPointerEventData : InputEventData
    {
        public int Count { get; set; }
        public IMixedRealityPointer Pointer { get; set; }
    }

    public interface IMixedRealityPointer
    {
        string PointerName { get; }
        IPointerResult Result { get; }
    }

    public class GenericPointer : IMixedRealityPointer, IPointerResult
    {
        public GenericPointer(string pointerName)
        {
            PointerName = pointerName;
        }

        public string PointerName { get; private set; }
        public IPointerResult Result { get { return this; } }
        public Microsoft.MixedReality.Toolkit.Physics.FocusDetails Details { get; set; }
    }

    // A hand's ray, from the hand away from the head.
    public class LinePointer : MonoBehaviour, IMixedRealityPointer, IPointerResult
    {
        public Handedness Handedness { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsInteractionEnabled { get { return IsActive && isActiveAndEnabled; } }
        public Vector3 Position { get { return transform.position; } }
        public Quaternion Rotation { get { return transform.rotation; } }
        public string PointerName { get { return name; } }
        public IPointerResult Result { get { return this; } }
        public Microsoft.MixedReality.Toolkit.Physics.FocusDetails Details { get; set; }
    }

    public static class PointerUtils
    {
        public static T GetPointer<T>(Handedness handedness) where T : class, IMixedRealityPointer
        {
            foreach (IMixedRealityInputSource source in CoreServices.InputSystem.DetectedInputSources)
                foreach (IMixedRealityPointer pointer in source.Pointers)
                    if (pointer is T found && (!(pointer is LinePointer line) || (line.Handedness & handedness) != 0))
                        return found;
            return null;
        }
    }

    public interface IPointerResult
    {
        Microsoft.MixedReality.Toolkit.Physics.FocusDetails Details { get; }
    }

    // The hand ray: from the main camera to the target, hitting the first collider on its way;
    // the cursor ("CursorPress") sits where it hits.
    public class HandRayPointer : IMixedRealityPointer, IPointerResult
    {
        static GameObject cursor;

        public HandRayPointer(GameObject target)
        {
            if (target == null)
                return;
            Vector3 from = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
            Vector3 to = target.transform.position;
            var details = new Microsoft.MixedReality.Toolkit.Physics.FocusDetails { Point = to, Normal = (from - to).normalized, Object = target };
            if (to != from && UnityEngine.Physics.Raycast(from, to - from, out RaycastHit hit))
                details = new Microsoft.MixedReality.Toolkit.Physics.FocusDetails { Point = hit.point, Normal = hit.normal, Object = hit.collider.gameObject };
            Details = details;
            if (cursor == null)
            {
                cursor = new GameObject("CursorPress");
                Object.DontDestroyOnLoad(cursor);
            }
            cursor.transform.SetPositionAndRotation(details.Point, Quaternion.LookRotation(details.Normal));
        }

        public string PointerName { get { return "Hand Ray"; } }
        public IPointerResult Result { get { return this; } }
        public Microsoft.MixedReality.Toolkit.Physics.FocusDetails Details { get; private set; }
    }

    // Raises its events when the object it sits on is clicked.
    public class PointerHandler : MonoBehaviour, IMixedRealityPointerHandler
    {
        public PointerUnityEvent OnPointerClicked { get; set; } = new PointerUnityEvent();

        void IMixedRealityPointerHandler.OnPointerDown(MixedRealityPointerEventData eventData) { }
        void IMixedRealityPointerHandler.OnPointerDragged(MixedRealityPointerEventData eventData) { }
        void IMixedRealityPointerHandler.OnPointerUp(MixedRealityPointerEventData eventData) { }

        void IMixedRealityPointerHandler.OnPointerClicked(MixedRealityPointerEventData eventData)
        {
            OnPointerClicked.Invoke(eventData);
        }
    }

    public class PointerUnityEvent : UnityEvent<MixedRealityPointerEventData>
    {
    }

    public class FocusEventData : BaseInputEventData
    {
    }

    public interface IMixedRealityFocusHandler : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnFocusEnter(FocusEventData eventData);
        void OnFocusExit(FocusEventData eventData);
    }

    public interface IMixedRealityPointerHandler : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnPointerDown(MixedRealityPointerEventData eventData);
        void OnPointerDragged(MixedRealityPointerEventData eventData);
        void OnPointerUp(MixedRealityPointerEventData eventData);
        void OnPointerClicked(MixedRealityPointerEventData eventData);
    }

    public interface IMixedRealityInputHandler : UnityEngine.EventSystems.IEventSystemHandler
    {
        void OnInputUp(InputEventData eventData);
        void OnInputDown(InputEventData eventData);
    }

    public interface IMixedRealityHandJointService : IMixedRealityDataProvider
    {
        Transform RequestJointTransform(TrackedHandJoint joint, Handedness handedness);
        bool IsHandTracked(Handedness handedness);
    }

    // Hand joints fed by the device stand-in; no hand is tracked until it sets one.
    public class HandJointService : IMixedRealityHandJointService
    {
        static readonly string[] fingers = { "thumb", "index", "middle", "ring", "pinky" };
        static readonly TrackedHandJoint[] tips = { TrackedHandJoint.ThumbTip, TrackedHandJoint.IndexTip, TrackedHandJoint.MiddleTip, TrackedHandJoint.RingTip, TrackedHandJoint.PinkyTip };
        readonly Dictionary<Handedness, LinePointer> rays = new Dictionary<Handedness, LinePointer>();

        // Stand-in only: the device stand-in holds a hand at a point (its joints there, each
        // fingertip 8 cm up when straight, 3 cm forward when curled), or lets it go (null).
        public void Track(Handedness handedness, Vector3? position)
        {
            foreach (TrackedHandJoint joint in Enum.GetValues(typeof(TrackedHandJoint)))
                if (position.HasValue)
                    poses[(joint, handedness)] = new MixedRealityPose(position.Value, Quaternion.identity);
                else
                    poses.Remove((joint, handedness));
            if (!position.HasValue)
                return;
            for (int i = 0; i < tips.Length; i++)
            {
                HandPoseUtils.curls.TryGetValue((fingers[i], handedness), out float curl);
                poses[(tips[i], handedness)] = new MixedRealityPose(position.Value + Vector3.Lerp(Vector3.up * 0.08f, Vector3.forward * 0.03f, curl), Quaternion.identity);
            }
            ((MixedRealityInputSystem)CoreServices.InputSystem).RaiseHandJoints(handedness, poses.Where(p => p.Key.Item2 == handedness).ToDictionary(p => p.Key.Item1, p => p.Value));
        }

        // Stand-in only: the fingers' curls (thumb, index, middle, ring, pinky, from 0 straight to
        // 1 curled) and the index pinch.
        public void Curl(Handedness handedness, float[] values)
        {
            for (int i = 0; i < values.Length && i < 6; i++)
                HandPoseUtils.curls[(i < 5 ? fingers[i] : "pinch", handedness)] = values[i];
            if (IsHandTracked(handedness))
                Track(handedness, poses[(TrackedHandJoint.Wrist, handedness)].Position);
        }

        // Each tracked hand as an input source with its ray, from the hand away from the head.
        internal IEnumerable<IMixedRealityInputSource> Sources()
        {
            foreach (Handedness hand in new[] { Handedness.Left, Handedness.Right })
            {
                if (!HandJointUtils.TryGetJointPose(TrackedHandJoint.IndexKnuckle, hand, out MixedRealityPose knuckle))
                    continue;
                if (!rays.TryGetValue(hand, out LinePointer ray) || ray == null)
                {
                    var go = new GameObject(hand + " Hand Ray");
                    Object.DontDestroyOnLoad(go);
                    rays[hand] = ray = go.AddComponent<LinePointer>();
                    ray.Handedness = hand;
                }
                Vector3 head = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
                ray.transform.SetPositionAndRotation(knuckle.Position, knuckle.Position == head ? Quaternion.identity : Quaternion.LookRotation(knuckle.Position - head));
                yield return new BaseGenericInputSource(InputSourceType.Hand, ray);
            }
        }

        internal readonly Dictionary<(TrackedHandJoint, Handedness), MixedRealityPose> poses = new Dictionary<(TrackedHandJoint, Handedness), MixedRealityPose>();
        readonly Dictionary<(TrackedHandJoint, Handedness), Transform> transforms = new Dictionary<(TrackedHandJoint, Handedness), Transform>();

        public bool IsHandTracked(Handedness handedness)
        {
            return poses.Keys.Any(k => (k.Item2 & handedness) != 0);
        }

        public Transform RequestJointTransform(TrackedHandJoint joint, Handedness handedness)
        {
            if (!transforms.TryGetValue((joint, handedness), out Transform t) || t == null)
            {
                var go = new GameObject($"{handedness} {joint}");
                Object.DontDestroyOnLoad(go);
                transforms[(joint, handedness)] = t = go.transform;
            }
            if (HandJointUtils.TryGetJointPose(joint, handedness, out MixedRealityPose pose))
                t.SetPositionAndRotation(pose.Position, pose.Rotation);
            return t;
        }
    }

}

namespace Microsoft.MixedReality.Toolkit.Physics
{
    public struct FocusDetails
    {
        public Vector3 Point { get; set; }
        public Vector3 Normal { get; set; }
        public GameObject Object { get; set; }
    }
}

namespace Microsoft.MixedReality.Toolkit.Input.Utilities
{
    public class CanvasUtility : MonoBehaviour
    {
    }
}

namespace Microsoft.MixedReality.Toolkit.UI
{
    // A clickable: the device stand-in's `press` invokes OnClick when it is enabled.
    public class Interactable : MonoBehaviour
    {
        public UnityEvent OnClick { get; set; } = new UnityEvent();
        public bool IsEnabled { get; set; } = true;
        public bool IsToggled { get; set; }
        public bool HasPhysicalTouch { get; set; }
        public bool HasPress { get; set; }

        public void TriggerOnClick()
        {
            if (IsEnabled)
                OnClick.Invoke();
        }

        /// <summary>
        /// The immediate flag is ignored and OnClick runs at once, whereas MRTK, without immediate,
        /// only marks the click and raises it on a later update.
        /// </summary>
        public void TriggerOnClick(bool immediate)
        {
            TriggerOnClick();
        }
    }

    public class ButtonConfigHelper : MonoBehaviour
    {
        public string MainLabelText { get; set; }
        public string IconName { get; private set; }
        public UnityEvent OnClick { get { return GetComponent<Interactable>()?.OnClick; } }

        /// <summary>
        /// Only the name is kept and no icon is shown, unlike MRTK, which puts the named icon on
        /// the button.
        /// </summary>
        public void SetCharIconByName(string iconName)
        {
            IconName = iconName;
        }

        public void SetQuadIconByName(string iconName)
        {
            IconName = iconName;
        }

        public Texture QuadIcon { get; private set; }

        public void SetQuadIcon(Texture icon)
        {
            QuadIcon = icon;
        }
    }

    public class PressableButton : MonoBehaviour
    {
        public UnityEvent ButtonPressed { get; set; } = new UnityEvent();
        public UnityEvent ButtonReleased { get; set; } = new UnityEvent();

        public void Press()
        {
            ButtonPressed.Invoke();
            ButtonReleased.Invoke();
        }
    }

    public class PressableButtonHoloLens2 : PressableButton
    {
    }

    public class SliderEventData
    {
        public SliderEventData(float oldValue, float newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public float OldValue { get; private set; }
        public float NewValue { get; private set; }
    }

    public class SliderEvent : UnityEvent<SliderEventData>
    {
    }

    // Raises OnValueUpdated whenever its value is set, and at Start with its first value; the
    // device stand-in slides it and then raises OnInteractionEnded. Its track runs along its x axis.
    public class PinchSlider : MonoBehaviour
    {
        float sliderValue = 0.5f;

        public SliderEvent OnValueUpdated { get; set; } = new SliderEvent();
        public SliderEvent OnInteractionEnded { get; set; } = new SliderEvent();
        public GameObject ThumbRoot { get; set; }
        public Vector3 SliderStartPosition { get { return transform.TransformPoint(new Vector3(-0.5f, 0f, 0f)); } }
        public Vector3 SliderTrackDirection { get { return transform.TransformDirection(Vector3.right); } }

        public float SliderValue
        {
            get { return sliderValue; }
            set
            {
                float old = sliderValue;
                sliderValue = value;
                OnValueUpdated.Invoke(new SliderEventData(old, value));
            }
        }

        void Start()
        {
            OnValueUpdated.Invoke(new SliderEventData(sliderValue, sliderValue));
        }
    }

    public class MoveAxisConstraint : MonoBehaviour
    {
        public AxisFlags ConstraintOnMovement { get; set; }
        public bool UseLocalSpaceForConstraint { get; set; }
    }

    [Flags]
    public enum DialogButtonType { None = 0, Close = 1, Confirm = 2, Cancel = 4, Accept = 8, Yes = 16, No = 32, OK = 64 }

    public enum DialogState { Uninitialized, Opening, WaitingForInput, InputReceived, Closing, Closed }

    public class DialogResult
    {
        public DialogButtonType Buttons { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DialogButtonType Result { get; set; }
    }

    // The dialog: one child button per button type (named "Yes", "No", ...); pressing one
    // closes the dialog with that result.
    public class Dialog : MonoBehaviour
    {
        public DialogResult Result { get; private set; }
        public DialogState State { get; private set; } = DialogState.Uninitialized;
        public event Action<DialogResult> OnClosed;

        public static Dialog Open(GameObject dialogPrefab, DialogButtonType buttons, string title, string message, bool placeForNearInteraction, Action<DialogResult> onClosed = null)
        {
            GameObject go = dialogPrefab != null ? Instantiate(dialogPrefab) : new GameObject("Dialog");
            Dialog dialog = go.GetComponent<Dialog>() ?? go.AddComponent<Dialog>();
            dialog.Result = new DialogResult { Buttons = buttons, Title = title, Message = message };
            foreach (DialogButtonType type in Enum.GetValues(typeof(DialogButtonType)))
            {
                if (type == DialogButtonType.None || (buttons & type) == 0)
                    continue;
                // Each button is a bare object named after its type, with no label or mesh, and
                // the title and message are only logged, where MRTK shows them on the dialog
                // prefab.
                var button = new GameObject(type.ToString());
                button.transform.SetParent(go.transform, false);
                button.AddComponent<Interactable>().OnClick.AddListener(() => dialog.Dismiss(type));
            }
            if (onClosed != null)
                dialog.OnClosed += onClosed;
            dialog.State = DialogState.WaitingForInput;
            Debug.Log($"Dialog: {title} - {message} [{buttons}]");
            return dialog;
        }

        void Dismiss(DialogButtonType type)
        {
            if (State != DialogState.WaitingForInput)
                return;
            // Goes straight to Closed, skipping the InputReceived and Closing states that MRTK's
            // dialog passes through.
            Result.Result = type;
            State = DialogState.Closed;
            OnClosed?.Invoke(Result);
            Destroy(gameObject);
        }

    }

    public class ManipulationEventData
    {
        public GameObject ManipulationSource { get; set; }
    }

    public class ManipulationEvent : UnityEvent<ManipulationEventData>
    {
    }

    // Grabbing, fed by the device stand-in: Started, then Ended.
    public class ObjectManipulator : MonoBehaviour
    {
        public ManipulationEvent OnManipulationStarted { get; set; } = new ManipulationEvent();
        public ManipulationEvent OnManipulationEnded { get; set; } = new ManipulationEvent();

        // No hand holds an object between the device stand-in's commands, so there is nothing to end.
        public void ForceEndManipulation()
        {
        }
    }

    public class ManipulationHandler : MonoBehaviour
    {
        public ManipulationEvent OnManipulationStarted { get; set; } = new ManipulationEvent();
        public ManipulationEvent OnManipulationEnded { get; set; } = new ManipulationEvent();
    }

    public class RotationAxisConstraint : MonoBehaviour
    {
        public AxisFlags ConstraintOnRotation { get; set; }
    }

    public class CursorContextObjectManipulator : MonoBehaviour
    {
    }

}

namespace Microsoft.MixedReality.Toolkit.UI.BoundsControlTypes
{
    public enum BoundsControlActivationType { ActivateOnStart, ActivateByProximity, ActivateByPointer, ActivateByProximityAndPointer, ActivateManually }

    public enum BoundsCalculationMethod { RendererOverCollider, ColliderOverRenderer, ColliderOnly, RendererOnly }
}

namespace Microsoft.MixedReality.Toolkit.UI.BoundsControl
{
    using Microsoft.MixedReality.Toolkit.UI.BoundsControlTypes;

    public class ProximityEffectConfiguration
    {
        public bool ProximityEffectActive { get; set; }
        public float ObjectMediumProximity { get; set; }
        public float ObjectCloseProximity { get; set; }
        public float FarScale { get; set; }
        public float MediumScale { get; set; }
        public float CloseScale { get; set; }
        public float FarGrowRate { get; set; }
        public float MediumGrowRate { get; set; }
        public float CloseGrowRate { get; set; }
    }

    public class HandlesConfiguration
    {
        public Material HandleMaterial { get; set; }
        public Material HandleGrabbedMaterial { get; set; }
    }

    public class BoxDisplayConfiguration
    {
        public Material BoxMaterial { get; set; }
    }

    public class BoundsControl : MonoBehaviour
    {
        public GameObject Target { get; set; }
        public BoxCollider BoundsOverride { get; set; }
        public BoundsControlActivationType BoundsControlActivation { get; set; }
        public BoundsCalculationMethod CalculationMethod { get; set; }
        public ProximityEffectConfiguration HandleProximityEffectConfig { get; set; }
        public HandlesConfiguration ScaleHandlesConfig { get; } = new HandlesConfiguration();
        public HandlesConfiguration RotationHandlesConfig { get; } = new HandlesConfiguration();
        public BoxDisplayConfiguration BoxDisplayConfig { get; } = new BoxDisplayConfiguration();

        // Nothing is drawn here, so there is no box to recompute.
        public void UpdateBounds()
        {
        }
    }
}

namespace Microsoft.MixedReality.Toolkit.Experimental.UI
{
    public class MRTKTMPInputField : TMPro.TMP_InputField
    {
    }

    // The keyboard's own field carries what is typed on it; Enter submits and closes it.
    public class NonNativeKeyboard : MonoBehaviour
    {
        public static NonNativeKeyboard Instance { get; private set; }

        public TMPro.TMP_InputField InputField;
        public event Action<string> OnTextUpdated;
        public event EventHandler OnTextSubmitted;
        public event EventHandler OnClosed;

        void Awake()
        {
            Instance = this;
            if (InputField != null)
                InputField.onValueChanged.AddListener(text => OnTextUpdated?.Invoke(text));
        }

        public void PresentKeyboard()
        {
            gameObject.SetActive(true);
        }

        public void PresentKeyboard(string startText)
        {
            PresentKeyboard();
            InputField.text = startText;
        }

        public void Enter()
        {
            OnTextSubmitted?.Invoke(this, EventArgs.Empty);
            Close();
        }

        public void Close()
        {
            OnClosed?.Invoke(this, EventArgs.Empty);
            gameObject.SetActive(false);
        }
    }
}

namespace Microsoft.MixedReality.Toolkit.Dwell
{
    public class DwellUnityEvent : UnityEvent<IMixedRealityPointer>
    {
    }

    // Dwelling: while focus stays on the object its progress fills over TimeToCompleteDwell
    // seconds, then it completes; focus leaving cancels it.
    public class DwellHandler : MonoBehaviour, IMixedRealityFocusHandler
    {
        float started = -1f;

        public float TimeToCompleteDwell { get; set; } = 2f;
        public float DwellProgress { get; private set; }
        public DwellUnityEvent DwellStarted { get; set; } = new DwellUnityEvent();
        public DwellUnityEvent DwellCompleted { get; set; } = new DwellUnityEvent();
        public DwellUnityEvent DwellCanceled { get; set; } = new DwellUnityEvent();

        public void OnFocusEnter(FocusEventData eventData)
        {
            started = Time.time;
            // The dwell events pass null for the pointer here, where MRTK passes the pointer that
            // is dwelling.
            DwellStarted.Invoke(null);
        }

        public void OnFocusExit(FocusEventData eventData)
        {
            if (started >= 0f)
                DwellCanceled.Invoke(null);
            started = -1f;
            DwellProgress = 0f;
        }

        void Update()
        {
            if (started < 0f)
                return;
            DwellProgress = Mathf.Clamp01((Time.time - started) / TimeToCompleteDwell);
            if (DwellProgress < 1f)
                return;
            started = -1f;
            DwellCompleted.Invoke(null);
        }
    }

    // MRTK's dwell example base: a progress image and the dwell events it answers.
    public class BaseDwellSample : MonoBehaviour
    {
        [SerializeField]
        protected UnityEngine.UI.Image dwellVisualImage = null;
        protected DwellHandler DwellHandler;

        protected virtual void Awake()
        {
            DwellHandler = GetComponent<DwellHandler>();
        }

        public virtual void DwellStarted(IMixedRealityPointer pointer)
        {
        }

        public virtual void DwellCanceled(IMixedRealityPointer pointer)
        {
        }

        public virtual void DwellCompleted(IMixedRealityPointer pointer)
        {
            ButtonExecute();
        }

        public virtual void ButtonExecute()
        {
        }
    }
}

namespace Microsoft.MixedReality.Toolkit.Examples.Experimental.DialogTest
{
    // The namespace of MRTK's dialog example, which PlayerSetting and Session import.
    internal static class DialogTestNamespace
    {
    }
}
