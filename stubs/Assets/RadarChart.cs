// Stands in for the radar asset's RadarChart (radarChartMaster): a polygon over evenly spread spokes, each parameter
// being the length of its spoke from 0 (centre) to 1 (rim). Nothing is drawn; it keeps its parameters and colours.
using UnityEngine;

namespace radarChartMaster
{
    public class RadarChart : MonoBehaviour
    {
        public float[] Parameters = new float[0];
        public Color InnerColor = Color.white;
        public Color OuterColor = Color.white;

        public void SetParameters(float[] parameters)
        {
            Parameters = (float[])parameters.Clone();
        }
    }
}
