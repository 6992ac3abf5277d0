/*
 * Saved production system state, holding only the choices state, which is created empty.
 */
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class ProductionSystemState
    {
        public ProductionChoicesManagerState choicesState;

        public ProductionSystemState()
        {
            choicesState = new ProductionChoicesManagerState();
        }
    }
}
