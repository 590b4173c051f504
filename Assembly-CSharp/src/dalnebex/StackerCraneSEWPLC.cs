/*
 * DriveTo fills a fixed pick/drop template by text replacement and gives each order a new
 * HostOrder number before writing it to the PLC text signal.
 */
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Builds the same order JSON as StackerCraneOrder, with commas as decimal separators.
    /// </summary>
    public class StackerCraneSEWPLC : dalnebexBehavior, IStackerCraneInterface
    {
        public PLCInputText SignalOrder;
        [ReadOnly]
        public int CurrentOrderID;
        string orderjson;
        string ordertemplate;

        void Awake()
        {
            // The template is built in Awake, so DriveTo calls from other components' Start find
            // it.
            ordertemplate = @"
        {
            ""version"": ""1.1.0"",
            ""orderId"": ""HostOrder_1"",
            ""owner"": ""HOST"",
            ""tasks"": [
                {
                    ""type"": ""pick"",
                    ""params"": {
                        ""locationId"": ""STATION100.1000""
                    }
                },
                {
                    ""type"": ""drop"",
                    ""params"": {
                        ""locationId"": ""STORAGE600.2000""
                    }
                }
            ]
        }";
        }
        /// <summary>
        /// Example: x 1500.5, y 2000, dest x -300 and dest y 800 give PICK1500,5.2000 and
        /// DROP-300.800; all spaces and line breaks are then removed, so the order goes out on one
        /// line.
        /// </summary>
        string CreateOrder(float xPos, float yPos, float xPosDest, float yPosDest)
        {
            orderjson = ordertemplate;
            // Decimal points become commas, as the PLC splits X from Y at the first '.'.
            string poshash_pick = "PICK" + xPos.ToString().Replace(".", ",")
            + "." + yPos.ToString().Replace(".", ",");
            string poshash_drop = "DROP" + xPosDest.ToString().Replace(".", ",")
            + "." + yPosDest.ToString().Replace(".", ",");

            orderjson = orderjson.Replace("STATION100.1000", poshash_pick);
            orderjson = orderjson.Replace("STORAGE600.2000", poshash_drop);

            // The counter is incremented before use, so with a zero counter the first order is
            // HostOrder_1; the new number is what makes the receiver accept the order.
            CurrentOrderID++;

            orderjson = orderjson.Replace("HostOrder_1", "HostOrder_" + CurrentOrderID.ToString());

            orderjson = orderjson.Replace("\n", "");
            orderjson = orderjson.Replace("\r", "");
            orderjson = orderjson.Replace(" ", "");

            return orderjson;

        }

        public void DriveTo(float xPos, float yPos, float zPos, float xPosDest, float yPosDest, float zPosDest)
        {
            // While the component is disabled, no order is written and the counter does not
            // advance.
            if (!this.enabled)
            {
                return;
            }

            string order = CreateOrder(xPos, yPos, xPosDest, yPosDest);
            // Without a signal assigned, the order is still built and numbered but not sent.
            if (SignalOrder != null) SignalOrder.Value = order;
        }


    }
}
