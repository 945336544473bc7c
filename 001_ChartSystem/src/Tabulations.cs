/*
 * Keyboard navigation over the ordered objects list. Tab selects the next entry and Shift+Tab the
 * previous one, wrapping at both ends. Enter clicks the selected button, or moves to the next
 * entry and clicks it if it is a button. Nothing happens unless the current selection is in the
 * list, and Enter is ignored in multiline input fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Tabulations : MonoBehaviour
{
    public List<GameObject> objects = new List<GameObject>();

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (objects.Count > 0)
            {
                // -1 when nothing is selected or the selection is not in the list.
                int index = objects.IndexOf(EventSystem.current.currentSelectedGameObject);
                if (index != -1)
                {
                    // Maj + Tabs
                    if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                    {
                        // Adding Count before subtracting keeps the result non-negative: with 4
                        // objects, index 0 gives (0+3)%4 = 3.
                        EventSystem.current.SetSelectedGameObject(objects[(index + objects.Count - 1) % objects.Count]);
                    }
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(objects[(index + 1) % objects.Count]);
                    }
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (objects.Count > 0)
            {
                // If Multiline input Ignore
                if (EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>().lineType == InputField.LineType.MultiLineNewline)
                    return;


                int index = objects.IndexOf(EventSystem.current.currentSelectedGameObject);
                if (index != -1)
                {
                    // Input ?
                    Button buttonFlag = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
                    // A selected button is clicked directly, without moving the selection.
                    if (buttonFlag)
                    {
                        buttonFlag.onClick.Invoke();
                        return;
                    }

                    // else navigation next button
                    EventSystem.current.SetSelectedGameObject(objects[(index + 1) % objects.Count]);

                    // Then if has button invoke
                    Button currentButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
                    // After moving on, for example from the last of 4 objects (index 3) to index
                    // 0, that entry is clicked if it is a button.
                    if (currentButton)
                    {
                        currentButton.onClick.Invoke();
                    }
                }
            }
        }
    }
}
