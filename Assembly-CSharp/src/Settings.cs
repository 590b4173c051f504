/*
 * Copies the Inspector settings into PLC_Lagersteuerung, automaticallyGetBoxes and seven sensors
 * during Awake, so they must be set before play. Edits made afterward are not passed on. Two
 * Inspector buttons queue get or put requests on the controller, and each is hidden while its
 * automatic mode is on.
 */
using UnityEngine;
using NaughtyAttributes;

public class Settings : MonoBehaviour
{
    [Header("References (do not change)")]
    public dalnebex.PLC_Lagersteuerung Lagersteuerung;

    public automaticallyGetBoxes AutomaticDelivery;

    // sensor for rays
    public dalnebex.Sensor sensor1;
    public dalnebex.Sensor sensor2;
    public dalnebex.Sensor sensor3;
    public dalnebex.Sensor sensor4;
    public dalnebex.Sensor sensor5;
    public dalnebex.Sensor sensor6;
    public dalnebex.Sensor sensor7;

    [Header("Settings (change before play)")]
    public int NumberOfBoxesPerSide;
    public bool AutomaticStoringEnabled;
    public bool AutomaticDeliveryEnabled;

    public float GripPositionOnConveyorInMM;

    public int MinimalColumnDistanceOfRbgs;

    public bool SafeMode;

    public bool ShowSensorRays;

    [Tooltip("if true, 'random' simulation will be reproducable due to fixed seeds")]
    public bool SetSeeds;
    [ShowIf("SetSeeds")]
    [Tooltip("Initiation Values for random numbers within simulation")]
    public int[] seedsForRandomSimulation = new int[3];

    void Awake()
    {
        Lagersteuerung.BoxesPerSide = NumberOfBoxesPerSide;

        Lagersteuerung.automaticStoringEnabled = AutomaticStoringEnabled;

        Lagersteuerung.ArmExtensionOnConveyor = GripPositionOnConveyorInMM;

        // The distance is given in columns and converted by Delta_X, so 3 columns with a Delta_X
        // of 1.5 gives 4.5. This relies on Delta_X already holding its value when this Awake runs.
        Lagersteuerung.minDistanceRBGs = MinimalColumnDistanceOfRbgs * Lagersteuerung.Delta_X;

        Lagersteuerung.safeMode = SafeMode;

        AutomaticDelivery.automaticallyGetBoxesEnabled = AutomaticDeliveryEnabled;

        // Rays are only switched off here, so when this is true each sensor keeps its own setting.
        if (!ShowSensorRays)
        {
            //turn off sensor laser view
            sensor1.ShowSensorLinerenderer = false;
            sensor2.ShowSensorLinerenderer = false;
            sensor3.ShowSensorLinerenderer = false;
            sensor4.ShowSensorLinerenderer = false;
            sensor5.ShowSensorLinerenderer = false;
            sensor6.ShowSensorLinerenderer = false;
            sensor7.ShowSensorLinerenderer = false;
        }

        Lagersteuerung.SetSeeds = SetSeeds;
        // The array itself is handed over, so the controller and this component share the same
        // array.
        Lagersteuerung.seedsForRandomSimulation = seedsForRandomSimulation;

    }

    [HideIf("AutomaticDeliveryEnabled")]
    [Button("GetBoxes")]
    private void GetBoxes()
    {
        Lagersteuerung.enqueue_get_boxes();
    }

    [HideIf("AutomaticStoringEnabled")]
    [Button("PutBoxes")]
    private void PutBoxes()
    {
        Lagersteuerung.enqueue_put_boxes();
    }

    void Update()
    {
    }

}
