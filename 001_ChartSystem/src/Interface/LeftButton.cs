/*
 * Tints the attached Image with hoverColor while the pointer is over it, and restores the colour
 * captured in Start when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Interface
{
    public class LeftButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color hoverColor;
        private Color _initColor;
        private Image _image;

        public GameObject isSelectedFeedBack;
        public GameObject isHoveredFeedBack;

        // Use this for initialization
        void Start()
        {
            _image = GetComponent<Image>();
            // The colour is captured only once, so any colour set later by other code is replaced
            // by this one on pointer exit.
            _initColor = _image.color;
        }

        // Update is called once per frame
        void Update()
        {}

        public void OnPointerEnter(PointerEventData eventData)
        {
            _image.color = hoverColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _image.color = _initColor;
        }
    }
}
