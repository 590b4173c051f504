/*
 * Both Start and Update are empty, so this component does nothing at runtime.
 */
using UnityEngine;

public class SetInputFloatLikeOutput : MonoBehaviour
{
    
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
