/*
 * Places and tilts this part like the rod of a crank driven by the Drive on leadingMovement. Each
 * LateUpdate reads the drive angle in degrees, sets the part's height above the crank center and
 * tilts it relative to its starting angle.
 */
using UnityEngine;

public class Follow_trans_rot : MonoBehaviour
{
    public GameObject leadingMovement;
    public float RotationAngleAtStart;
    public float length_of_part = 0.095f;
    public float radius_of_rotating_part = 0.035f;
    private float angle_of_rotating_part;
    private float y_dist_to_rot_center;
    private float startAngleOfThisPart;
    private Vector3 currentPosition;
    public float AngleOfRotatingPart;
    public float angle_of_this_part;
    public bool reverseDirection;
    private float y_value_of_rot_center;
    private float relativeRotationAngle;

    private float get_y_dist_to_rot_center(float rot_pos)
    {
        float rad = Mathf.Deg2Rad * rot_pos;
        // For crank radius r, rod length L and angle θ, the height is r·cosθ + √(L² − (r·sinθ)²).
        // With the defaults, 0° gives 0.13 and 90° gives about 0.088. L must be at least r·|sinθ|
        // for the root to be valid.
        return radius_of_rotating_part * Mathf.Cos(rad) + Mathf.Sqrt(Mathf.Pow(length_of_part, 2) - Mathf.Pow(radius_of_rotating_part * Mathf.Sin(rad), 2));
    }

    void Start()
    {
        // This is the rod tilt at RotationAngleAtStart, which serves as zero so the start pose has
        // no added rotation.
        startAngleOfThisPart = Mathf.Rad2Deg * Mathf.Asin(radius_of_rotating_part * Mathf.Sin(RotationAngleAtStart * Mathf.Deg2Rad) / length_of_part);
        // The crank center height is read only once, so later y moves of leadingMovement are not
        // followed.
        y_value_of_rot_center = leadingMovement.transform.position.y;
    }
    void LateUpdate()
    {
        angle_of_rotating_part = leadingMovement.GetComponent<dalnebex.Drive>().CurrentPosition;
        y_dist_to_rot_center = get_y_dist_to_rot_center(angle_of_rotating_part);
        currentPosition = transform.position;
        currentPosition.y = y_value_of_rot_center + y_dist_to_rot_center;
        transform.position = currentPosition;
        

        angle_of_this_part = Mathf.Rad2Deg * Mathf.Asin(radius_of_rotating_part * Mathf.Sin(angle_of_rotating_part * Mathf.Deg2Rad) / length_of_part);
        relativeRotationAngle = angle_of_this_part - startAngleOfThisPart;

        if (reverseDirection)
        {
            relativeRotationAngle *= -1;
        }

        // The tilt is applied on x with a fixed 90° yaw, and it replaces any other rotation.
        transform.rotation = Quaternion.Euler(relativeRotationAngle, 90f, 0f);

        AngleOfRotatingPart = angle_of_rotating_part;
    }
}
