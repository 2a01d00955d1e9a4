/*
 * Lifts any Player-tagged object entering this trigger so its position sits at its collider's top.
 */
using UnityEngine;

public class ChangeGroundOffset : MonoBehaviour
{
    [SerializeField] Camera cam;
    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player"))
            other.gameObject.transform.position = other.bounds.center + Vector3.up * (other.bounds.size.y/2);
    }
}
