/*
 * Keeps all listed scrollbars at one value. Each frame, a bar whose value differs from its stored
 * last value counts as moved, and that value is copied to every bar.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AssociatedScrolling : MonoBehaviour
{
    private List<float> _OldScrollbarValues;
    public List<Scrollbar> Scrollbars;

    // Start is called before the first frame update
    void Start()
    {
        _OldScrollbarValues = new List<float>();
        for (int k = 0; k < Scrollbars.Count; k++)
        {
            _OldScrollbarValues.Add(Scrollbars[k].value);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Scrollbars.Count > 1)
        {
            // Defaults to the first bar's value. If several bars moved this frame, the last one in
            // list order wins.
            float NewValue = Scrollbars[0].value;
            for( int k = 0; k < Scrollbars.Count; k++)
            {
                if (Scrollbars[k].value != _OldScrollbarValues[k])
                {
                    _OldScrollbarValues[k] = Scrollbars[k].value;
                    NewValue = Scrollbars[k].value;
                }
            }
            for (int k = 0; k < Scrollbars.Count; k++)
            {
                Scrollbars[k].value = NewValue;
            }
        }
    }
}
