/*
 * Moves this object in y as the crank angle of the Drive on leadingMovement changes, using the
 * crank–rod height formula. The result is shifted so that the angle at start maps to y = 0.
 */
using UnityEngine;

public class Follow_translation : MonoBehaviour
{
    public float length = 0.95f;
    public float radius = 0.035f;
    public GameObject leadingMovement;
    public float offset;
    private float angle;
    private float coord;
    private Vector3 pos;
    public float angle_readoff;

    private float position_y(float rot_pos)
    {
        float rad = Mathf.Deg2Rad * rot_pos;
        return radius * Mathf.Cos(rad) + Mathf.Sqrt(Mathf.Pow(length, 2) - Mathf.Pow(radius * Mathf.Sin(rad), 2));
    }

    void Start()
    {
        angle = leadingMovement.GetComponent<dalnebex.Drive>().CurrentPosition;
        // This overwrites any offset set in the Inspector, so y starts at exactly zero.
        offset = position_y(angle);
    }

    void LateUpdate()
    {
        angle = leadingMovement.GetComponent<dalnebex.Drive>().CurrentPosition;
        coord = position_y(angle) - offset;
        pos = transform.position;
        pos.y = coord;
        transform.position = pos;
        angle_readoff = angle;
    }
}
