/*
 * ChangeLocale starts a coroutine that waits one frame and then ends, unless the active flag is
 * set.
 */
using System.Collections;
using UnityEngine;

public class LanguageScripts : MonoBehaviour
{
    private bool active;

    public void ChangeLocale(int localeID)
    {
        if (active == true)
        {
            return;
        }
        StartCoroutine(SetLocale(localeID));
    }

    IEnumerator SetLocale(int _localeID)
    {
        yield return null;
    }
}
