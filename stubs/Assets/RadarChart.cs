// Stands in for the radar asset's RadarChart (radarChartMaster): a polygon over evenly spread spokes, each parameter
// being the length of its spoke from 0 (centre) to 1 (rim). Nothing is drawn; it keeps its colours.
using UnityEngine;

namespace radarChartMaster
{
    public class RadarChart : MonoBehaviour
    {
        public Color InnerColor = Color.white;
        public Color OuterColor = Color.white;

        public void SetParameters(float[] parameters)
        {
        }
    }
}
