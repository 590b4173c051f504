/*
 * Turns this object every frame so its forward axis points at AimAt.
 */
using UnityEngine;

public class Upper_cylinder : MonoBehaviour
{
    public GameObject AimAt;

    void Start()
    {
    }

    void Update()
    {
        transform.rotation = Quaternion.LookRotation(AimAt.transform.position - transform.position);
    }
}
