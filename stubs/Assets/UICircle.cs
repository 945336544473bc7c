// Stands in for UnityEngine.UI.Extensions' UICircle: a circle graphic filled up to a share of its turn. Nothing is
// drawn; it keeps its fill and colour.
namespace UnityEngine.UI.Extensions
{
    public class UICircle : Graphic
    {
        public int fillPercent = 100;

        /// <summary>
        /// Filled share of the circle, in percent.
        /// </summary>
        public int FillPercent
        {
            get { return fillPercent; }
            set { fillPercent = value; }
        }
    }
}
