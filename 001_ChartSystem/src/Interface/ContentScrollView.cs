/*
 * Every frame, sets the scroll content's height to its height at Start plus each mini panel's
 * current height; sizeDelta's width component is set to zero.
 */
using UnityEngine;

namespace Interface
{
    public class ContentScrollView : MonoBehaviour
    {
        public RectTransform content;
        public LeftMiniPanel[] minipanels;
        private float height;

        void Start()
        {
            height = content.sizeDelta.y;
        }

        void Update()
        {
            float totalHeight = height;
            foreach (LeftMiniPanel panel in minipanels)
            {
                totalHeight += panel.GetSize().y;
            }
            content.sizeDelta = Vector2.up * totalHeight;
        }
    }
}
