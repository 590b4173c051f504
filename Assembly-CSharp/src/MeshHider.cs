/*
 * Hide disables every MeshRenderer on this object and its active children, and the objects stay
 * active.
 */
using UnityEngine;

public class MeshHider : MonoBehaviour
{
    public void Hide()
    {
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer rendererComponent in renderers)
        {
            rendererComponent.enabled = false;
        }
    }
}
