// Stand-in for Photon Voice 2's PUN parts: a recorder that transmits or not, a speaker that plays
// while a remote player's voice arrives, and the view that tells both. No audio is carried.
using System.Linq;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class Recorder : MonoBehaviour
    {
        public bool TransmitEnabled { get; set; }

        public bool IsCurrentlyTransmitting
        {
            get { return isActiveAndEnabled && TransmitEnabled && Microphone.devices.Length > 0; }
        }
    }

    public class Speaker : MonoBehaviour
    {
        public bool IsPlaying { get; internal set; }
    }
}

namespace Photon.Voice.PUN
{
    // The local player's view transmits through its recorder; a remote player's view plays
    // through its speaker.
    public class PhotonVoiceView : MonoBehaviour
    {
        public Recorder RecorderInUse
        {
            get { return GetComponent<PhotonView>().IsMine ? GetComponent<Recorder>() : null; }
        }

        public Speaker SpeakerInUse
        {
            get { return GetComponent<PhotonView>().IsMine ? null : GetComponent<Speaker>(); }
        }

        public bool IsRecording
        {
            get { return RecorderInUse != null && RecorderInUse.IsCurrentlyTransmitting; }
        }

        public bool IsSpeaking
        {
            get { return SpeakerInUse != null && SpeakerInUse.IsPlaying; }
        }
    }
}

namespace UnityStandIn
{
    // Stand-in only: a remote player starts or stops speaking; returns how many speakers play it.
    public static class VoiceStandIn
    {
        public static int Talk(string nick, bool speaking)
        {
            Speaker[] speakers = Object.FindObjectsOfType<Speaker>().Where(s => s.GetComponent<PhotonView>()?.Owner?.NickName == nick).ToArray();
            foreach (Speaker s in speakers)
                s.IsPlaying = speaking;
            return speakers.Length;
        }
    }
}
