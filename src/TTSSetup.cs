/*
 * Holds two inspector-set strings, an OpenAI key and custom text, and nothing else.
 */
using UnityEngine;
using OpenAI;
public class TTSSetup : MonoBehaviour
{
    [SerializeField] private string openAIKey;
    [SerializeField] private string customText;

}
