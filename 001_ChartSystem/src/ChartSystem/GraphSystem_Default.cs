/*
 * Uses GraphSystemBase unchanged as the standard graph system.
 */
using UnityEngine;
using UnityEngine.UI;
using Module;
using I2.Loc;

namespace ChartSystem
{
    public class GraphSystem_Default : GraphSystemBase
    {

        public GraphSystem_Default() : base()
        {
        }

    }
}
