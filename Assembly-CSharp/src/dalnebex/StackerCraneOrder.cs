/*
 * Turns a crane move request into a compact JSON transport order and writes it to a PLC text
 * signal. DriveTo fills a fixed pick/drop template by text replacement and numbers each order, so
 * the receiving side can tell a new order from one it has already handled.
 */
using UnityEngine;

namespace dalnebex
{
    public class StackerCraneOrder : dalnebexBehavior, IStackerCraneInterface
    {
        public PLCInputText SignalOrder;
        [ReadOnly]
        public int CurrentOrderID;
        string orderjson;
        string ordertemplate;

        void Awake()
        {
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
        /// Each position pair becomes prefix, X, a dot, then Y; for example, x 1500.5 and y 2000
        /// give PICK1500,5.2000. With the counter at 0, the first order is HostOrder_1. Spaces and
        /// line breaks are stripped at the end.
        /// </summary>
        string CreateOrder(float xPos, float yPos, float xPosDest, float yPosDest)
        {
            orderjson = ordertemplate;

            string poshash_pick = "PICK" + xPos.ToString().Replace(".", ",")
                + "." + yPos.ToString().Replace(".", ",");

            string poshash_drop = "DROP" + xPosDest.ToString().Replace(".", ",")
                + "." + yPosDest.ToString().Replace(".", ",");

            orderjson = orderjson.Replace("STATION100.1000", poshash_pick);
            orderjson = orderjson.Replace("STORAGE600.2000", poshash_drop);

            CurrentOrderID++;

            orderjson = orderjson.Replace("HostOrder_1", "HostOrder_" + CurrentOrderID.ToString());

            orderjson = orderjson.Replace("\n", "");
            orderjson = orderjson.Replace("\r", "");
            orderjson = orderjson.Replace(" ", "");

            return orderjson;

        }

        public void DriveTo(float xPos, float yPos, float zPos, float xPosDest, float yPosDest, float zPosDest)
        {
            // While the component is disabled, nothing is sent and the order counter stays
            // unchanged.
            if (!this.enabled)
            {
                return;
            }

            string order = CreateOrder(xPos, yPos, xPosDest, yPosDest);
            if (SignalOrder != null) SignalOrder.Value = order;
        }


    }
}
