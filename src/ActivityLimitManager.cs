/*
 * Counts how often each named activity has been used and caps it per activity unless the paid flag
 * on UsersInRoomServerSync is set. The counts survive restarts in an AES-encrypted JSON file. One
 * persistent instance holds the list, and callers go through CanPerformActivity and
 * PerformActivity. Each use attempt or reset writes the whole list back to disk. Awake loads the
 * saved counts into the list set up in the inspector, so limits come from the inspector and only
 * counts come from the file.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

public class ActivityLimitManager : MonoBehaviour
{
    public static ActivityLimitManager instance;

    /// <summary>
    /// Per-activity counter, serialized both for the inspector and, through
    /// SerializableActivityList, for the save file.
    /// </summary>
    [System.Serializable]
    public class Activity
    {
        public ActivityName name;
        public int usageLimit;
        public int currentUsage;

        public Activity(ActivityName name, int usageLimit)
        {
            this.name = name;
            this.usageLimit = usageLimit;
            this.currentUsage = 0;
        }

        /// <summary>
        /// With usageLimit 3, usages 0, 1 and 2 pass and 3 fails, unless isPaid is set, which
        /// allows any count.
        /// </summary>
        public bool CanPerform()
        {
            return currentUsage < usageLimit || UsersInRoomServerSync.instance.isPaid;
        }

        /// <summary>
        /// Counts a use only when CanPerform allows it, so in paid mode currentUsage can rise above
        /// usageLimit; a refused use only shows a message.
        /// </summary>
        public void PerformActivity()
        {
            if (CanPerform())
            {
                currentUsage++;
            }
            else
            {
                UserNotification.instance.ShowMessage($"Activity '{name}' has reached its usage limit.", true);
            }
        }

        public void ResetUsage()
        {
            currentUsage = 0;
        }
    }

    /// <summary>
    /// Wrapper needed because JsonUtility serializes objects, not a bare list at the top level.
    /// </summary>
    [System.Serializable]
    public class SerializableActivityList
    {
        public List<Activity> activities;

        public SerializableActivityList(List<Activity> activities)
        {
            this.activities = activities;
        }
    }

    public enum ActivityName
    {
        gptBoard,
        scatter,
        videoPlayer,
        slidePlayer,
        productManager,
    }

    /// <summary>
    /// One entry per ActivityName, kept in step with the enum by OnValidate; lookups by name take
    /// the first match.
    /// </summary>
    public List<Activity> activities = new List<Activity>();
    /// <summary>
    /// Its UTF-8 bytes become the AES key, so their length must be one Aes accepts: 16, 24 or 32
    /// bytes.
    /// </summary>
    private const string encryptionKey = "REPLACE_KEY_0016";
    /// <summary>
    /// Starts with a slash because it is appended directly to Application.persistentDataPath.
    /// </summary>
    private const string fileName = "/activityStates.json";

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        LoadActivityStates();
    }

    /// <summary>
    /// Editor callback: adds an entry with limit 3 for each enum value that lacks one, then drops
    /// entries whose stored value no longer matches an enum member, for example after a member is
    /// removed.
    /// </summary>
    private void OnValidate()
    {
        // Add activities for each enum value if not already present
        foreach (ActivityName activityName in Enum.GetValues(typeof(ActivityName)))
        {
            if (!activities.Exists(a => a.name == activityName))
            {
                activities.Add(new Activity(activityName, 3));
            }
        }

        // Remove any activities that are no longer in the enum
        activities.RemoveAll(activity => !Enum.IsDefined(typeof(ActivityName), activity.name));
    }

    public bool CanPerformActivity(ActivityName activityName)
    {
        var activity = activities.Find(a => a.name == activityName);
        // An activity missing from the list counts as not allowed.
        return activity != null && activity.CanPerform();
    }

    /// <summary>
    /// Saves after every attempt, counted or refused, because Activity.PerformActivity alone
    /// decides whether the count changes.
    /// </summary>
    public void PerformActivity(ActivityName activityName)
    {
        var activity = activities.Find(a => a.name == activityName);
        if (activity != null)
        {
            activity.PerformActivity();
            SaveActivityStates();
        }
        else
        {
            Debug.LogWarning($"Activity '{activityName}' not found.");
        }
    }

    public void ResetAllActivities()
    {
        foreach (var activity in activities)
        {
            activity.ResetUsage();
        }
        SaveActivityStates();
    }

    /// <summary>
    /// Writes the entire list, limits included, replacing any earlier file.
    /// </summary>
    public void SaveActivityStates()
    {
        var serializableList = new SerializableActivityList(activities);
        string json = JsonUtility.ToJson(serializableList, true);
        string encryptedJson = Encrypt(json, encryptionKey);
        File.WriteAllText(Application.persistentDataPath + fileName, encryptedJson);
        Debug.Log("Activity states saved.");
    }

    /// <summary>
    /// Copies back only currentUsage for names present in both the file and the list. File entries
    /// with no match are skipped, list entries absent from the file keep their counts, and
    /// usageLimit stays as set in the inspector. Decoding errors propagate to the caller.
    /// </summary>
    public void LoadActivityStates()
    {
        string filePath = Application.persistentDataPath + fileName;
        if (File.Exists(filePath))
        {
            string encryptedJson = File.ReadAllText(filePath);
            string json = Decrypt(encryptedJson, encryptionKey);
            var serializableList = JsonUtility.FromJson<SerializableActivityList>(json);
            foreach (var loadedActivity in serializableList.activities)
            {
                var activity = activities.Find(a => a.name == loadedActivity.name);
                if (activity != null)
                {
                    activity.currentUsage = loadedActivity.currentUsage;
                }
            }
            Debug.Log("Activity states loaded.");
        }
        else
        {
            Debug.Log("No saved activity states found.");
        }
    }

    /// <summary>
    /// ContextMenu lets this be run from the component's menu in the inspector.
    /// </summary>
    [ContextMenu("Reset Activity States")]
    public void ResetActivityStates()
    {
        ResetAllActivities();
        Debug.Log("Activity states reset.");
    }

    /// <summary>
    /// Output is Base64 of a fresh random IV followed by the ciphertext, so saving the same states
    /// twice gives different text.
    /// </summary>
    private string Encrypt(string plainText, string key)
    {
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);
        using (var aes = Aes.Create())
        {
            aes.Key = keyBytes;
            aes.GenerateIV();
            byte[] iv = aes.IV;
            using (var memoryStream = new MemoryStream())
            {
                memoryStream.Write(iv, 0, iv.Length);
                using (var cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                }
                // Runs after the CryptoStream is disposed, which writes the final padded block;
                // ToArray still works on a closed MemoryStream.
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }
    }

    /// <summary>
    /// Reverses Encrypt: the first BlockSize/8 bytes (16 for AES's 128-bit block) are read as the
    /// IV, and the rest is decrypted and read back as text.
    /// </summary>
    private string Decrypt(string cipherText, string key)
    {
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);
        byte[] fullCipher = Convert.FromBase64String(cipherText);
        using (var aes = Aes.Create())
        {
            aes.Key = keyBytes;
            using (var memoryStream = new MemoryStream(fullCipher))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                memoryStream.Read(iv, 0, iv.Length);
                aes.IV = iv;
                using (var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (var reader = new StreamReader(cryptoStream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
    }
}
