/*
 * Keeps a UI element at the screen position of a world target plus offset. It updates once in
 * Start, and again every LateUpdate when dynamic is set. The Inspector button and offset edits
 * rerun Awake and Reposition outside play.
 */
using UnityEngine;
using NaughtyAttributes;

[RequireComponent(typeof(RectTransform))]
public class rvUIFollowObject : MonoBehaviour
{
    [Tooltip("The world-space transform to follow")]
    public Transform target;
    [Tooltip("Your Canvas (must be Screen Space Overlay)")]
    public Canvas canvas;

    public bool dynamic;
    [OnValueChanged(nameof(TestEditor))]
    public Vector2 offset;

    RectTransform _rt, _canvasRect;

    [Button]
    private void TestEditor()
    {
        Awake();
        Reposition();
    }

    void Awake()
    {
        _rt = GetComponent<RectTransform>();
        _canvasRect = canvas.GetComponent<RectTransform>();
    }

    void Start()
    {
        Reposition();
    }
    void LateUpdate()
    {
        if (!dynamic)
        {
            return;
        }
        Reposition();
    }

    private void Reposition()
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(target.position);
        // A null camera matches a Screen Space Overlay canvas, which turns the Camera.main screen
        // point into a canvas-local point.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _canvasRect, screenPos, null, out Vector2 localPoint);
        _rt.anchoredPosition = localPoint + offset;
    }
}
