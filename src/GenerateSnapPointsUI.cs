/*
 * Offers a one-shot button for generating snap points on stand objects. The amount-checker buttons
 * start hidden, and the panel hides itself for non-stands or when the generator uses custom stand
 * points. Pressing the button reveals the checkers, runs the generator and hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenerateSnapPointsUI : MonoBehaviour
{
    [SerializeField] private List<GameObject> snapAmountCheckerButtons;
    [SerializeField] private SnapableObject snapableObject;
    [SerializeField] private SnapPointsGenerator snapPointsGenerator;
    private void Awake()
    {
        foreach (var item in snapAmountCheckerButtons)
        {
            item.SetActive(false);
        }
    }


    private void Start()
    {
        // With no snapableObject assigned, the panel stays visible.
        if(snapableObject != null)
        {
            if (!snapableObject.isStand)
            {
                gameObject.SetActive(false);
            }
            else
            {
                if(snapableObject.isStand && snapPointsGenerator.IsCustomStandSnapPoints)
                {
                    gameObject.SetActive(false);
                }
            }
        }
        
    }

    public void GenerateSnapPointsButtons()
    {
        foreach (var item in snapAmountCheckerButtons)
        {
            item.SetActive(true);

        }
        snapPointsGenerator.GenerateSnapPoints();
        gameObject.SetActive(false);
    }
}
