using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Base of the project's components.
    /// </summary>
    public class dalnebexBehavior : MonoBehaviour
    {
    }
}
