/*
 * Every frame, including in edit mode, sets the preferred height to the tallest listed child's
 * height plus a 16-unit margin.
 */
using UnityEngine;
using UnityEngine.UI;
 
[ExecuteInEditMode]
public class AutoResizeLayout : LayoutElement
{
    
    public RectTransform[] children;

    private void Update()
    {
        preferredHeight = 0;

        foreach(RectTransform el in children)
        {
            
            if (el.rect.height > preferredHeight)
            {
                preferredHeight = el.rect.height;
            }
        }
        preferredHeight += 16;
    }

}
