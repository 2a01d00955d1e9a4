/*
 * Each frame, reads a float from every listed input action and writes it to the named Animator
 * float parameter, so analog input values directly drive the animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimateOnInput : MonoBehaviour
{

    public List<AnimationInput> animationInputs;
    public Animator animator;

    private void Update()
    {
        foreach (AnimationInput item in animationInputs)
        {
            // The action must yield a float value.
            var triggerValue = item.action.action.ReadValue<float>();
            animator.SetFloat(item.animationPropertyName, triggerValue);
        }
    }
}

[System.Serializable]
public class AnimationInput
{
    public string animationPropertyName;
    public UnityEngine.InputSystem.InputActionProperty action;
}
