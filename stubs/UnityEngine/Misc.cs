// Stand-in for smaller Unity modules: Video, Scripting, Serialization, Animations (Rigging), UIElements,
// Profiling.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object
    {
        public double length { get; set; }
    }

    // Holds what is to be played; "preparing" succeeds on the next frame when a clip or URL is set.
    public class VideoPlayer : Behaviour
    {
        bool prepared;

        public VideoSource source { get; set; }
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isPrepared { get { return prepared && (source == VideoSource.Url ? !string.IsNullOrEmpty(url) : clip != null); } }
        public bool playOnAwake { get; set; }
        public double time { get; set; }
        public double length { get { return clip?.length ?? 0; } }
        public RenderTexture targetTexture { get; set; }

        public void Prepare()
        {
            UnityStandIn.Engine.Post(() => prepared = true);
        }

        public void Play()
        {
            prepared = true;
            isPlaying = true;
            isPaused = false;
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
        }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            time = 0;
        }

        /// <summary>
        /// Empty in this stub, so no audio track is ever muted, unlike Unity, which mutes the given
        /// track when the player outputs audio directly.
        /// </summary>
        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
        }
    }
}

namespace UnityEngine.Animations
{
    public class ParentConstraint : Behaviour
    {
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class RigBuilder : Behaviour
    {
    }
}

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }

    public class Button : VisualElement
    {
    }
}

namespace Unity.Profiling
{
    // The namespace ProductAPIManager imports.
    internal static class ProfilingNamespace
    {
    }
}
