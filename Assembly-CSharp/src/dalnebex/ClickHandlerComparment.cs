using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Passes a click on the compartment to the warehouse manager, with the compartment's Fixer.
    /// </summary>
    [RequireComponent(typeof(Fixer))]
    public class ClickHandlerComparment : dalnebexBehavior
    {
        public WarehouseManager warehouseManager;

        void OnMouseDown()
        {
            warehouseManager.OnComparmentClicked(GetComponent<Fixer>());
        }
    }
}
