/*
 * Manages a rack of storage compartments and dispatches transport orders to stacker cranes. Awake
 * builds the compartment grid, keyed by text indices, and fills a share of it with parts at
 * random. The conveyor controller reports arriving parts and an empty outbound place, and the
 * crane-ready edge frees the crane. Each of these events runs EventCtrl, which chooses inbound or
 * outbound, moves the chosen compartment between the free and occupied lists and sends the crane
 * coordinates scaled by 1000. Clicked compartments are queued and take precedence over random
 * choice.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Serializable so that offsets can be edited as list entries in the Inspector; GetPosition
    /// applies only the first matching entry.
    /// </summary>
    [Serializable]
    public class OffSetHight
    {
        public int StorageRow;
        public float hightOffset;
    }
    [Serializable]
    public class OffSetWidth
    {
        public int StorageColumn;
        public float widthOffset;
    }
    public class WarehouseManager : MonoBehaviour
    {
        public bool AutomaticMode = true;
        public List<OffSetHight> OffSetHights = new List<OffSetHight>();
        public List<OffSetWidth> OffSetWidths = new List<OffSetWidth>();
        /// <summary>
        /// In scene units, like the compartment sizes; positions are multiplied by 1000 before they
        /// go into an order.
        /// </summary>
        public float DistanceCranetoRack = 1;
        public float PercentageFillLevelAtStart = 50;
        /// <summary>
        /// Added to the drop Y after the 1000-fold scaling, so it is in the order's units, not
        /// scene units.
        /// </summary>
        public float LiftingHightPickUpCompartment = 20;
        [Tooltip("Drop right (positive z-Axis of Drop position)")]
        public bool DropRight = true;
        /// <summary>
        /// Idle cranes; a crane moves to OccupiedCranes while it carries out a transport.
        /// </summary>
        public List<StackerCraneOrder> Cranes = new List<StackerCraneOrder>();
        [ReadOnly]
        public List<MU> partsWaitingInbound = new List<MU>();
        [ReadOnly]
        public List<MU> partsInWarehouse = new List<MU>();
        /// <summary>
        /// Indices of filled compartments; warehouseCompartments holds the free ones, and each
        /// index is moved between the two lists, never copied.
        /// </summary>
        [ReadOnly]
        public List<string> occupiedCompartments = new List<string>();
        [Tooltip("Number of storage columns - x Direction")]
        public int CompartmentColumns;
        [Tooltip("Number of storage rows - y Direction")]
        public int CompartmentRows;
        public float CompartmentWidth;
        public float CompartmentHeight;
        public float CompartmentDepth;
        public GameObject MUResource;
        public GameObject PickUpPoint;
        public GameObject DropPoint;
        public PLCOutputBool StackerCraneReady;
        [ReadOnly]
        public List<string> UserDefinedPartsToRemove = new List<string>();
        [ReadOnly]
        public List<string> UserDefinedCompartmentsForInbound = new List<string>();

        public WarehousePLC WarehousePLC;


        List<string> warehouseCompartments = new List<string>();
        GameObject compartments;
        bool CompartmentParentFound;
        /// <summary>
        /// Two-way map between compartment index strings and their Fixer components, filled in
        /// CreateCompartment.
        /// </summary>
        Hashtable index_compartmentGOs = new Hashtable();
        Hashtable compartmentGO_index = new Hashtable();

        List<StackerCraneOrder> OccupiedCranes = new List<StackerCraneOrder>();
        /// <summary>
        /// The fixed seed 1 makes the start fill and the random inbound compartments repeat from
        /// run to run.
        /// </summary>
        System.Random random = new System.Random(1);

        bool prioIn;
        bool prioOut;
        bool OutboundIsEmpty;

        /// <summary>
        /// Record which direction started last, so EventCtrl tries the other direction first next
        /// time.
        /// </summary>
        bool lastTransportInbound;
        bool lastTransportOutbound;

        bool oldstackercraneready;

        void FixedUpdate()
        {
            // On the rising edge of crane-ready, the first occupied crane is freed; this assumes a
            // single crane. A crane the manager did not send frees none.
            if (StackerCraneReady.Value != oldstackercraneready)
            {
                if (StackerCraneReady.Value && OccupiedCranes.Count > 0)
                {
                    this.SignalTransportFinished(OccupiedCranes[0]);
                }
            }
            oldstackercraneready = StackerCraneReady.Value;
        }

        void Awake()
        {
            Transform compartmentsTransform = this.transform.Find("Compartments");
            if (compartmentsTransform != null)
            {
                compartments = compartmentsTransform.gameObject;
                CompartmentParentFound = true;
            }

            // Each compartment is instantiated from the Compartment resource, which needs
            // ClickHandlerComparment and Fixer components.
            GameObject compartmentResource = (GameObject)Resources.Load("Compartment");
            for (int i = 0; i < CompartmentColumns; i++)
            {
                for (int j = 0; j < CompartmentRows; j++)
                {
                    // All compartments share one depth value, -DistanceCranetoRack -
                    // CompartmentDepth/2, which also ends up in their index string.
                    this.CreateCompartment(-DistanceCranetoRack -CompartmentDepth/2, compartmentResource, i, j);
                }
            }

            // Insert parts in warehouse at start
            for (int i = 0; i < (int)(CompartmentColumns * CompartmentRows * PercentageFillLevelAtStart / 100); i++)
            {
                GameObject mu = Instantiate(MUResource);
                // The part count is truncated: 10 columns × 5 rows at 50 % gives 25 parts. Each
                // chosen compartment leaves the free list, so none is filled twice.
                int j = random.Next(0, warehouseCompartments.Count);
                string index = warehouseCompartments[j];
                Fixer fixer = index_compartmentGOs[index] as Fixer;

                Vector3 pos = this.GetPositionByString(index);

                mu.transform.parent = this.transform;
                mu.transform.localPosition = pos;
                fixer.Fix(mu.GetComponent<MU>());

                partsInWarehouse.Add(mu.GetComponent<MU>());
                occupiedCompartments.Add(index);
                warehouseCompartments.Remove(index);
            }
            Invoke("EventCtrl", 1.0f);
        }
        public void SignalPartIn(MU part)
        {
            this.partsWaitingInbound.Add(part);
            this.EventCtrl();
        }
        public void SignalOutboundEmpty()
        {
            OutboundIsEmpty = true;
            this.EventCtrl();
        }
        /// <summary>
        /// Returns the crane to the idle list and tries the next transport at once.
        /// </summary>
        public void SignalTransportFinished(StackerCraneOrder crane)
        {
            this.OccupiedCranes.Remove(crane);
            this.Cranes.Add(crane);
            this.EventCtrl();
        }


        public void EventCtrl()
        {
            // With no idle crane nothing can start; the next crane-ready edge calls this method
            // again.
            if (this.Cranes.Count == 0) return;

            bool transportstarted = false;

            // After an inbound transport, outbound gets the first try, and after an outbound one,
            // inbound does. The flag is cleared whether or not that try succeeds, and then the
            // plain order below, outbound before inbound, applies. Outbound also needs
            // OutboundIsEmpty, which the conveyor controller sets.
            if (lastTransportInbound)
            {
                if (occupiedCompartments.Count > 0 && OutboundIsEmpty)
                {
                    transportstarted = CheckStartOutbound();
                }
                lastTransportInbound = false;
                if (transportstarted) { return; }
            }
            if (lastTransportOutbound)
            {
                if (partsWaitingInbound.Count > 0 && warehouseCompartments.Count > 0)
                {
                    transportstarted = CheckStartInbound();

                }
                lastTransportOutbound = false;
                if (transportstarted) { return; }
            }
            if (occupiedCompartments.Count > 0 && OutboundIsEmpty)
            {
                transportstarted = CheckStartOutbound();
                if (transportstarted) { return; }
            }
            if (partsWaitingInbound.Count > 0 && warehouseCompartments.Count > 0)
            {
                transportstarted = CheckStartInbound();
                if (transportstarted) { return; }
            }
        }
        public void OnComparmentClicked(Fixer comp)
        {
            // Clicking a full compartment queues it for removal once. Clicking an empty one queues
            // it for inbound once.
            string index = compartmentGO_index[comp] as string;
            if (comp.MUSFixed.Count > 0)
            {
                // you have to take the part out of the warehouse
                if (!UserDefinedPartsToRemove.Contains(index)) UserDefinedPartsToRemove.Add(index);
            }
            else
            {

                if (!UserDefinedCompartmentsForInbound.Contains(index)) UserDefinedCompartmentsForInbound.Add(index);
            }
            // In automatic mode the queued click waits for the next event; in manual mode it is
            // dispatched right away.
            if (!AutomaticMode) this.EventCtrl();
        }

        /// <summary>
        /// Uses only the first idle crane, because the loop body returns or breaks on its first
        /// pass; that is also why removing the crane inside the foreach does not disturb the
        /// enumeration. Returns false when no destination is available, for example in manual mode
        /// with nothing queued.
        /// </summary>
        private bool CheckStartInbound()
        {
            // is a stackerCrane available
            foreach (StackerCraneOrder crane in this.Cranes)
            {

                // take next part from queue
                MU part = this.partsWaitingInbound[0];

                // get next free destination compartment
                string destindex = this.GetNextCompartmentForInbound();

                if (destindex == "") //There is no free destination compartment
                {
                    return false;
                }
                // Scene positions times 1000 give the order coordinates. Destination Y gets the
                // lifting height and Z gets half the compartment depth; for example, depth index
                // -1.25 and depth 0.5 give Z -1250 + 250 = -1000.
                Vector3 destPos = this.GetPositionByString(destindex) * 1000;
                Vector3 startPos = this.PickUpPoint.transform.localPosition * 1000;
                // The lists are updated before the crane is sent, so the compartment counts as
                // occupied during the transport and cannot be chosen again.
                this.warehouseCompartments.Remove(destindex);
                this.occupiedCompartments.Add(destindex);
                this.partsWaitingInbound.Remove(part);
                this.partsInWarehouse.Add(part);

                this.OccupiedCranes.Add(crane);
                this.Cranes.Remove(crane);
                crane.DriveTo(startPos.x, startPos.y, startPos.z, destPos.x, destPos.y + LiftingHightPickUpCompartment, destPos.z + CompartmentDepth * 1000 / 2);

                this.lastTransportInbound = true;

                break;
            }
            return true;
        }

        private bool CheckStartOutbound()
        {

            // is a stackerCrane available

            foreach (StackerCraneOrder crane in this.Cranes)
            {

                // take next part from queue
                string sourceindex = this.GetNextPartForOutbound();
                if (sourceindex == "") return false;


                Vector3 sourcePos = this.GetPositionByString(sourceindex) * 1000;
                // The compartment holds a fixed MU: GetNextPartForOutbound takes only occupied
                // compartments.
                MU part = (index_compartmentGOs[sourceindex] as Fixer).MUSFixed[0];
                // The part ends up absent from partsInWarehouse whether or not it was listed.
                if (!this.partsInWarehouse.Contains(part))
                { this.partsInWarehouse.Add(part); }
                this.partsInWarehouse.Remove(part);
                this.occupiedCompartments.Remove(sourceindex);
                // The source compartment counts as free from dispatch on, while the crane is still
                // on its way to it.
                warehouseCompartments.Add(sourceindex);

                this.OccupiedCranes.Add(crane);
                this.Cranes.Remove(crane);
                Vector3 destPos = this.DropPoint.transform.localPosition * 1000;
                crane.DriveTo(sourcePos.x, sourcePos.y, sourcePos.z, destPos.x, destPos.y, destPos.z);

                //do not move until part in outbound collected
                OutboundIsEmpty = false;
                this.lastTransportOutbound = true;

                break;
            }
            return true;
        }

        string GetNextCompartmentForInbound()
        {
            string index = "";
            // A queued compartment that was filled meanwhile is no longer a destination.
            UserDefinedCompartmentsForInbound.RemoveAll(i => !warehouseCompartments.Contains(i));
            // Queued compartments are served first, oldest first; random choice happens only in
            // automatic mode, and otherwise "" means no destination.
            if (UserDefinedCompartmentsForInbound.Count > 0)
            {
                index = UserDefinedCompartmentsForInbound[0];
                UserDefinedCompartmentsForInbound.RemoveAt(0);
            }
            else
            {
                if (AutomaticMode)
                {
                    int j = random.Next(0, warehouseCompartments.Count);
                    index = warehouseCompartments[j];
                }
            }

            return index;

        }
        string GetNextPartForOutbound()
        {
            string index = "";
            // A queued compartment that was emptied meanwhile has no part to take.
            UserDefinedPartsToRemove.RemoveAll(i => !occupiedCompartments.Contains(i));
            if (UserDefinedPartsToRemove.Count > 0)
            {
                index = UserDefinedPartsToRemove[0];
                UserDefinedPartsToRemove.RemoveAt(0);
            }
            else
            {
                if (AutomaticMode)
                {
                    // Drawn from Unity's global generator rather than the seeded one, so outbound
                    // choices are not tied to seed 1.
                    int j = UnityEngine.Random.Range(0, occupiedCompartments.Count);
                    index = occupiedCompartments[j];
                }
            }
            UnityEngine.Debug.Log("Nextpart:" + index);

            return index;

        }

        void CreateCompartment(float distanceCranetoRack, GameObject storageCompartmentResource, int i, int j)
        {
            GameObject comp = Instantiate(storageCompartmentResource);
            comp.GetComponent<ClickHandlerComparment>().warehouseManager = this;
            if (CompartmentParentFound)
            {
                comp.transform.parent = compartments.transform;
            }
            else
            {
                comp.transform.parent = this.transform;
            }
            comp.transform.localPosition = this.GetPosition(i, j, distanceCranetoRack);
            comp.transform.localRotation = Quaternion.identity;
            // The index text is column_row_depth, for example 3_2_-1.25; GetPositionByString
            // splits it at '_' to recover the position.
            string index = i.ToString() + "_" + j.ToString() + "_" + distanceCranetoRack.ToString();
            this.index_compartmentGOs.Add(index, comp.GetComponent<Fixer>());
            this.compartmentGO_index.Add(comp.GetComponent<Fixer>(), index);
            this.warehouseCompartments.Add(index);
        }
        Vector3 GetPositionByString(string index)
        {
            string[] strs = index.Split('_');
            // The depth is parsed with the current culture, matching the ToString that wrote it.
            return this.GetPosition(int.Parse(strs[0]), int.Parse(strs[1]), float.Parse(strs[2]));

        }
        Vector3 GetPosition(int i, int j, float distanceCranetoRack)
        {
            // Rows and columns are spaced by the compartment size, and at most one height offset
            // and one width offset apply: the first list entry whose threshold is reached. With
            // height entries {row 3, +0.1} then {row 1, +0.05}, row 4 gets +0.1 and row 2 gets
            // +0.05.
            Vector3 pos = new Vector3(i * CompartmentWidth, j * CompartmentHeight, distanceCranetoRack);
            if (OffSetHights != null && OffSetHights.Count > 0)
            {
                foreach (OffSetHight offsetHight in OffSetHights)
                {
                    if (j >= offsetHight.StorageRow)
                    {
                        pos = pos + new Vector3(0, offsetHight.hightOffset, 0);
                        break;
                    }
                }
            }
            if (OffSetWidths != null && OffSetWidths.Count > 0)
            {
                foreach (OffSetWidth offsetWidth in OffSetWidths)
                {
                    if (i >= offsetWidth.StorageColumn)
                    {
                        pos = pos + new Vector3(offsetWidth.widthOffset, 0, 0);
                        break;
                    }
                }
            }
            return pos;

        }

    

    }
}
