using UnityEngine;
using NaughtyAttributes;
using System.Collections.Generic;

public class FixNegativeScale : MonoBehaviour
{
    [Button("Fix Negative Scale")]
    private void Fix()
    {
        FixNegativeScaleObj(this.transform);
    }

    private void FixNegativeScaleObj(Transform obj)
    {
        // obj CHILDREN
        List<Transform> children = new();
        foreach (Transform child in obj)
        {
            children.Add(child);
        }
        foreach (Transform child in children)
        {
            child.SetParent(null, worldPositionStays: true);
        }



        // THE OBJECT ITSELF ...
        Vector3 currentScale = obj.localScale;

        // compute new scale by taking absolute values
        Vector3 newScale = new Vector3(
            Mathf.Abs(currentScale.x),
            Mathf.Abs(currentScale.y),
            Mathf.Abs(currentScale.z)
        );

        if (currentScale != newScale)
        {
            FixMesh(obj, currentScale, newScale);
            obj.localScale = newScale;

            // check for box collider
            FixBoxCollider(obj);
        }

        // obj's CHILDREN ...
        foreach (Transform child in children)
        {
            // Each child is fixed while it is detached, so its own scale is positive before it
            // goes back under the now positive parent.
            FixNegativeScaleObj(child);
            // Reparenting without worldPositionStays defaults to keeping world position, so
            // children end where they were.
            child.SetParent(obj);
        }
    }

    private void FixMesh(Transform obj, Vector3 originalScale, Vector3 newScale)
    {
        MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            // This edits the shared mesh asset, so every object using the same mesh is changed
            // too.
            Mesh mesh = meshFilter.sharedMesh;
            if (mesh != null)
            {
                // flip normals if the scale was negative on any axis
                Vector3[] normals = mesh.normals;
                // A mirror on one or more axes is treated as one flip; the vertex positions
                // themselves are left unchanged.
                if (originalScale.x < 0 || originalScale.y < 0 || originalScale.z < 0)
                {
                    for (int i = 0; i < normals.Length; i++)
                    {
                        normals[i] = -normals[i];
                    }
                    mesh.normals = normals;

                    // reverse triangle winding order
                    int[] triangles = mesh.triangles;
                    // Swapping two indices per triangle reverses winding so faces point outward
                    // again after the flip.
                    for (int i = 0; i < triangles.Length; i += 3)
                    {
                        int temp = triangles[i + 1];
                        triangles[i + 1] = triangles[i];
                        triangles[i] = temp;
                    }
                    mesh.triangles = triangles;
                }
            }
        }
    }

    private void FixBoxCollider(Transform obj)
    {
        BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            Vector3 size = boxCollider.size;

            // ensure collider size is positive
            size = new Vector3(
                Mathf.Abs(size.x),
                Mathf.Abs(size.y),
                Mathf.Abs(size.z)
            );

            boxCollider.size = size;
        }
    }
}
