/*
 * Multi-select dropdown built from a Template. Clicking the control clones the template as a list
 * on its own high-sorting canvas and puts a full-screen transparent blocker button just below it,
 * so a click anywhere else closes the list. RefreshOptionsDisplay fills the list by copying the
 * row named "Item" once per option, naming each copy with the option index and setting its toggle
 * from Selected. CloseDropdown reads the toggles back by parsing that index from the row names,
 * writes Selected into Options, rebuilds Results and the caption, and then destroys the list and
 * the blocker.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class MultipleChoiceDropdown : MonoBehaviour, IPointerClickHandler
{
    private GameObject _DropdownList;
    private GameObject _Blocker;

    public RectTransform Template;
    public Text CaptionText;
    public Text ItemText;

    /// <summary>
    /// Row names refer to positions in this list, and CloseDropdown indexes it by the number it
    /// parses from each name.
    /// </summary>
    public List<DataItem> Options = new List<DataItem>();

    public Dictionary<int, ResultItem> Results = new Dictionary<int, ResultItem>();

    public class DataItem
    {
        public UnityEngine.UI.Dropdown.OptionData Data;
        public System.Object ObjInstance;
        public bool Selected;

        public DataItem()
        {
            Data = new UnityEngine.UI.Dropdown.OptionData();
            ObjInstance = null;
            Selected = false;
        }


        public DataItem(UnityEngine.UI.Dropdown.OptionData data, System.Object objInstance = null, bool selected = false)
        {
            Data = data;
            ObjInstance = objInstance;
            Selected = selected;
        }


        /// <summary>
        /// Creates a new OptionData with the same text and image, but shares ObjInstance with the
        /// source.
        /// </summary>
        public DataItem(DataItem other)
        {
            Data = new UnityEngine.UI.Dropdown.OptionData(other.Data.text, other.Data.image);
            ObjInstance = other.ObjInstance;
            Selected = other.Selected;
        }
    }


    public class ResultItem
    {
        public int Index;
        public DataItem Data;

        public ResultItem()
        {
            Index = -1;
            Data = null;
        }


        public ResultItem(int index, DataItem data = null)
        {
            Index = index;
            Data = data;
        }


        /// <summary>
        /// other.Data must not be null, because the DataItem copy constructor reads its fields.
        /// </summary>
        public ResultItem(ResultItem other)
        {
            Index = other.Index;
            Data = new DataItem(other.Data);
        }
    }
    void Update()
    {

    }

    void RefreshOptionsDisplay()
    {
        // Does nothing while the list is closed; the rows are built when the list next opens.
        if (_DropdownList)
        {
            // The rows sit in the first child of the list's first child, which matches the
            // template's layout.
            Transform panel = _DropdownList.gameObject.transform.GetChild(0).GetChild(0);

            GameObject item = null;
            // Keeps the child named "Item" as the prototype row and passes every other child to
            // Destroy, which Unity carries out at the end of the frame.
            for (int i = 0; i < panel.childCount; i++)
            {
                if (panel.GetChild(i).name != "Item")
                {
                    Destroy(panel.GetChild(i).gameObject);
                }
                else
                {
                    item = panel.GetChild(i).gameObject;
                }
            }

            for (int i = 0; i < Options.Count; i++)
            {
                // Each copy is activated on its own, so it shows even when the prototype row is
                // inactive.
                GameObject row = Instantiate(item);
                row.SetActive(true);
                row.GetComponent<Toggle>().isOn = Options[i].Selected;
                row.transform.SetParent(panel.GetComponent<RectTransform>().transform);
                // Vector2.up * 32 is (0, 32): each row is 32 units tall and has no extra width.
                row.GetComponent<RectTransform>().sizeDelta = Vector2.up * 32;
                row.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                for (int j = 0; j < row.transform.childCount; j++)
                {
                    if (row.transform.GetChild(j).name == "Item Label")
                    {
                        row.transform.GetChild(j).GetComponent<Text>().text = Options[i].Data.text;
                    }
                }

                // The second space-separated word holds the option index: option 3 with the text
                // "Knee" becomes "Item 3 : Knee", which CloseDropdown parses back.
                row.name = "Item " + i + " : " + Options[i].Data.text;
            }
        }
    }

    void CloseDropdown()
    {
        // The list must be open; this is called from the blocker's click or from a second click on
        // the control.
        Transform panel = _DropdownList.gameObject.transform.GetChild(0).GetChild(0);

        CaptionText.text = string.Empty;

        Results.Clear();

        // k counts every non-prototype row, ticked or not, so Results keys skip unticked rows:
        // with three rows and the first and third ticked, the keys are 0 and 2.
        int k = 0;
        for (int i = 0; i < panel.childCount; i++)
        {
            if (panel.GetChild(i).name != "Item")
            {
                string[] split = panel.GetChild(i).name.Split(' ');
                if (split.Length > 1)
                {
                    int id = Convert.ToInt32(split[1]);
                    // The option becomes a new DataItem that shares Data and ObjInstance but takes
                    // its Selected value from the row's toggle.
                    Options[id] = new DataItem(Options[id].Data, Options[id].ObjInstance, panel.GetChild(i).GetComponent<Toggle>().isOn);


                    if (panel.GetChild(i).GetComponent<Toggle>().isOn)
                    {
                        // The first ticked option shows its own text, and any further ticked
                        // option changes the caption to "Multiple choices".
                        CaptionText.text = CaptionText.text != string.Empty ? "Multiple choices" : Options[id].Data.text;


                        Results[k] = new ResultItem(k, Options[id]);
                    }
                }

                k++;
            }
        }

        // Clearing both fields lets the next click open the list again.
        Destroy(_DropdownList.gameObject);
        _DropdownList = null;
        Destroy(_Blocker.gameObject);
        _Blocker = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_DropdownList == null)
        {
            _DropdownList = Instantiate(Template).gameObject;
            _DropdownList.SetActive(true);

            _DropdownList.transform.SetParent(GetComponent<RectTransform>().transform);

            _DropdownList.GetComponent<RectTransform>().sizeDelta = Vector2.up * 200;
            _DropdownList.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            _DropdownList.AddComponent<Canvas>();
            _DropdownList.GetComponent<Canvas>().overrideSorting = true;
            // The list sorts at 30000 and the blocker at 29999, so the blocker lies above other UI
            // but below the list and catches every click outside it.
            _DropdownList.GetComponent<Canvas>().sortingOrder = 30000;

            _DropdownList.AddComponent<GraphicRaycaster>();
            _DropdownList.AddComponent<CanvasGroup>();

            // Hides the first row child of the cloned template.
            _DropdownList.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);

            _DropdownList.name = "Dropdown List";

            RefreshOptionsDisplay();

            _Blocker = new GameObject();
            // The blocker is attached to the nearest parent canvas and stretched over it by
            // anchors 0 to 1 with a zero size delta.
            _Blocker.transform.SetParent(GetComponentInParent<Canvas>().transform);
            _Blocker.AddComponent<RectTransform>();
            _Blocker.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
            _Blocker.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
            _Blocker.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            _Blocker.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            _Blocker.AddComponent<Canvas>();
            _Blocker.GetComponent<Canvas>().overrideSorting = true;
            _Blocker.GetComponent<Canvas>().sortingOrder = 29999;

            _Blocker.AddComponent<GraphicRaycaster>();

            _Blocker.AddComponent<Image>();
            // The fully transparent image still serves as the raycast target for the blocker's
            // Button.
            _Blocker.GetComponent<Image>().color = new Color(0, 0, 0, 0);

            _Blocker.AddComponent<Button>();
            _Blocker.GetComponent<Button>().targetGraphic = _Blocker.GetComponent<Image>();
            _Blocker.GetComponent<Button>().onClick.AddListener(CloseDropdown);

            _Blocker.name = "Blocker";
        }
        else
        {
            // Clicking the control while the list is open closes it, just as a click on the
            // blocker does.
            CloseDropdown();
        }
    }

    public void AddOption(UnityEngine.UI.Dropdown.OptionData choice, object objInstance = null, bool state = false)
    {
        Options.Add(new DataItem(choice, objInstance, state));

        RefreshOptionsDisplay();
    }

    public void RemoveOption(UnityEngine.UI.Dropdown.OptionData choiceInstance)
    {
        // Removes by reference, so only options holding this exact OptionData instance are
        // removed.
        Options.RemoveAll(x => x.Data == choiceInstance);

        RefreshOptionsDisplay();
    }

    public void RemoveOption(string choiceText)
    {
        // Removes every option with matching text, not only the first one.
        Options.RemoveAll(x => x.Data.text == choiceText);

        RefreshOptionsDisplay();
    }

    public void ClearOptions()
    {
        Options.Clear();

        RefreshOptionsDisplay();
    }

    public void SetOptions(List<DataItem> options)
    {
        // Stores the caller's list itself, so later changes the caller makes to it also change
        // Options.
        Options = options;

        RefreshOptionsDisplay();
    }
}
