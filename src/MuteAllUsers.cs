/*
 * Mutes and unmutes the voices of every NetworkAvatar in the scene, and asks the local player's
 * VoiceController for the right to speak. Mute state is tracked by remembering which AudioSources
 * were muted here, so unmuting restores only those. The toggle flips a local flag and relabels the
 * button passed in.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Photon.Voice.PUN;
using Microsoft.MixedReality.Toolkit.UI;
using System.Collections.Generic;

public class MuteAllUsers : MonoBehaviour
{
    private bool allMuted = false;
    /// <summary>
    /// Holds only the sources this class muted, so unmuting leaves sources that were already muted
    /// elsewhere still muted.
    /// </summary>
    private List<AudioSource> mutedSources = new List<AudioSource>();

    public void SetMuteAllUsers(bool state)
    {
        if (state)
        {
            mutedSources.Clear();

            NetworkAvatar[] networkAvatars = FindObjectsOfType<NetworkAvatar>();
            foreach (NetworkAvatar avatar in networkAvatars)
            {
                AudioSource source = avatar.GetComponent<AudioSource>();
                // Skips avatars with no AudioSource and sources that are already muted.
                if (source != null && source.mute == false)
                {
                    source.mute = true;
                    mutedSources.Add(source);
                }
            }
        }
        else
        {
            foreach (AudioSource source in mutedSources)
            {
                // Avatars destroyed since muting leave null entries, and these are skipped.
                if (source != null)
                {
                    source.mute = false;
                }
            }
            mutedSources.Clear();
        }
    }

    public void ToggleMuteAllUsers(ButtonConfigHelper buttonInfo)
    {
        // The flag flips locally and does not check the current state of the sources.
        allMuted = !allMuted;
        SetMuteAllUsers(allMuted);

        buttonInfo.MainLabelText = allMuted ? "Unmute All" : "Mute All";
    }

    public void RequestToSpeakForMe()
    {
        NetworkAvatar[] networkAvatars = FindObjectsOfType<NetworkAvatar>();

        foreach (NetworkAvatar avatar in networkAvatars)
        {
            // Only the first avatar owned by this client is used. The method returns after it
            // whether or not a VoiceController was found.
            if (avatar.photonView != null && avatar.photonView.IsMine)
            {
                VoiceController vc = avatar.GetComponent<VoiceController>();
                if (vc != null)
                {
                    vc.RequestSpeech();
                    Debug.Log("[MuteAllUsers] RequestToSpeak gönderildi.");
                }
                else
                {
                    Debug.LogWarning("[MuteAllUsers] VoiceController bulunamadı.");
                }
                return;
            }
        }
    }
}
