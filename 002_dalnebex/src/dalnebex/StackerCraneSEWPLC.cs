using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Builds the same order JSON as StackerCraneOrder, but the numbers keep the current culture's
    /// decimal separator instead of being forced to commas.
    /// </summary>
    public class StackerCraneSEWPLC : dalnebexBehavior, IStackerCraneInterface
    {
        public PLCInputText SignalOrder;
        [ReadOnly]
        public int CurrentOrderID;
        string orderjson;
        string ordertemplate;

        void Start()
        {
            // The template is built in Start, so DriveTo calls made before Start would see a null
            // template.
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
        string CreateOrder(float xPos, float yPos, float xPosDest, float yPosDest)
        {
            orderjson = ordertemplate;
            // With a '.' decimal separator, a fractional X adds a second '.' and moves the point
            // where the PLC splits X from Y.
            string poshash_pick = "PICK" + xPos.ToString()
            + "." + yPos.ToString();
            string poshash_drop = "DROP" + xPosDest.ToString()
            + "." + yPosDest.ToString();

            orderjson = orderjson.Replace("STATION100.1000", poshash_pick);
            orderjson = orderjson.Replace("STORAGE600.2000", poshash_drop);

            CurrentOrderID++;

            // The ID is raised per order so the PLC, which skips repeated orderIds, accepts each
            // new job.
            orderjson = orderjson.Replace("HostOrder_1", "HostOrder_" + CurrentOrderID.ToString());

            orderjson = orderjson.Replace("\n", "");
            orderjson = orderjson.Replace("\r", "");
            orderjson = orderjson.Replace(" ", "");

            return orderjson;

        }

        public void DriveTo(float xPos, float yPos, float zPos, float xPosDest, float yPosDest, float zPosDest)
        {
            if (!this.enabled)
            {
                return;
            }

            string j = "";
            j = CreateOrder(xPos, yPos, xPosDest, yPosDest);
            if (SignalOrder != null) SignalOrder.Value = j;
        }


    }
}
