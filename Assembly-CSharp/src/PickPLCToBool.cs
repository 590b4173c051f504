/*
 * Each physics step copies the PLC Pick output to the grip, where true picks and false places.
 */
using UnityEngine;

public class PickPLCToBool : MonoBehaviour
{
    public dalnebex.PLCOutputBool Pick;
    public dalnebex.Grip grip;
    void Start()
    {
        
    }

    void FixedUpdate()
    {
        grip.PickObjects = Pick.Value;
        grip.PlaceObjects = !Pick.Value;
    }

}
