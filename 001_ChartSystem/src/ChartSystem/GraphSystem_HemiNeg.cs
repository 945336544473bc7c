/*
 * Turns custom parameters on only while the manager's current graph type is VVSCHART, then lists
 * parameters the same way GraphSystemBase does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Module;
using I2.Loc;

namespace ChartSystem
{
    public class GraphSystem_HemiNeg : GraphSystemBase
    {
        public GraphSystem_HemiNeg() : base()
        {
        }

        public override List<stringLocalized> GetParameters(List<Session> selectedSessions = null, ParameterType selectedParameterType = ParameterType.FINALS)
        {
            // The flag is set again on every call, so switching away from VVSCHART turns custom
            // parameters back off.
            if (GraphSystemManager.GetGraphType() == AModule.GraphType.VVSCHART)
            {
                this.useCustomParameters = true;
            }
            else
            {
                this.useCustomParameters = false;
            }

            return base.GetParameters(selectedSessions, selectedParameterType);
        }


    }
}
