/*
 * While enabled, sets the getBoxes PLC output on each rising edge of trigger_RBG_bereit. Toggling
 * the flag in the Inspector copies it straight to that output.
 */
using UnityEngine;
using NaughtyAttributes;

public class automaticallyGetBoxes : MonoBehaviour
{
    [OnValueChanged(nameof(getBoxes))]
    public bool automaticallyGetBoxesEnabled = false;
    public dalnebex.PLCOutputBool getBoxesBool;
    public dalnebex.PLCOutputBool trigger_RBG_bereit;

    private bool _lastTriggerValue = false;

    private bool triggerTurnedTrue(dalnebex.PLCOutputBool trigger)
    {
        return trigger.Value && !_lastTriggerValue;
    }

    private void getBoxes()
    {
        getBoxesBool.Value = automaticallyGetBoxesEnabled;
    }

    void Start()
    {
    }

    void Update()
    {
        if (automaticallyGetBoxesEnabled)
        {
            if (triggerTurnedTrue(trigger_RBG_bereit))  // When trigger_RBG_bereit is set true (since last update call)
            {
                getBoxesBool.Value = true;
            }
        }
        // This is stored every frame, even while disabled, so enabling the component does not fire
        // on a trigger that is already true.
        _lastTriggerValue = trigger_RBG_bereit.Value;
    }

}
