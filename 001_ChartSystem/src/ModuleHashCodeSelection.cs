/*
 * Drives a step-by-step picker that walks the arborescence from session type through category,
 * pathology and work down to body region. Each frame Update finds the first level still null and,
 * when it differs from the level on screen, RefreshPanel rebuilds one button per element from
 * GetElements, wiring each to the matching Set method through GetAction. Choosing a button fills
 * that level on the arborescence, so the next frame moves one level deeper, while Previous clears
 * the deepest filled level to step back. Searching stops once all five levels are set or All is
 * called, and Search starts again from the top.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModuleHashCodeSelection : MonoBehaviour
{
    public Arborescence arborescence;

    public RectTransform moduleHashCodeSelection_Panel;

    public Transform container;
    public GameObject template;

    public Button button_previous;
    public Button button_showAll;

    /// <summary>
    /// Level currently shown, 0 to 4; -1 matches no level, so the next Update always rebuilds the
    /// panel.
    /// </summary>
    private int searchingState;

    private bool _searching = true;

    private void Start()
    {
        Search();
    }

    private void Update()
    {
        // Visibility follows _searching every frame, so All or a finished selection hides the
        // panel with no further call.
        moduleHashCodeSelection_Panel.gameObject.SetActive(_searching);
        if (_searching)
        {
            // The first null field decides the level: with session type and category set but
            // pathology null, the level is 2; -1 means every level is filled.
            int newState = -1;
            if (arborescence._sessionType == null)
            {
                newState = 0;
            }
            else if (arborescence._category == null)
            {
                newState = 1;
            }
            else if (arborescence._pathology == null)
            {
                newState = 2;
            }
            else if (arborescence._work == null)
            {
                newState = 3;
            }
            else if (arborescence._bodyRegion == null)
            {
                newState = 4;
            }

            if (newState == -1)
            {
                _searching = false;
            }
            else if (searchingState != newState)
            {
                // Rebuilding only on a level change keeps the buttons from being recreated every
                // frame.
                RefreshPanel(newState);
            }
        }
    }

    private void RefreshPanel(int state)
    {
        Debug.Log("Refresh : " + state);
        // Runs backwards because DestroyImmediate removes each child at once, which shifts the
        // indices of the children after it.
        for (int i = container.childCount - 1; i >= 0; --i)
        {
            DestroyImmediate(container.GetChild(i).gameObject);
        }

        searchingState = state;
        var elements = GetElements(state);
        // k is the element's position in the array, and it becomes the index handed to the
        // arborescence Set call for that button.
        int k = 0;
        foreach (var element in elements)
        {
            GameObject newButton = Instantiate(template, container);
            newButton.transform.Find("Text").GetComponent<Text>().text = element.GetName();
            newButton.GetComponent<Button>().onClick.AddListener(GetAction(searchingState, k));
            ++k;
        }

        // Two buttons per row, 300 units each, plus 96: five buttons give ceil(2.5) = 3 rows, so
        // the height is 3 * 300 + 96 = 996.
        moduleHashCodeSelection_Panel.sizeDelta = new Vector2(936, Mathf.Ceil(container.childCount / 2.0f) * 300f + 96);
    }

    private ModulePathologies.HierarchyElement[] GetElements(int state)
    {
        switch (state)
        {
            case 0:
                return ModulePathologies.GetSessionTypes();
            case 1:
                return arborescence._sessionType.GetCategories();
            case 2:
                return arborescence._category.GetPathologies();
            case 3:
                return arborescence._pathology.GetWorks();
            case 4:
                return arborescence._work.GetBodyRegions();
            default:
                // Any other level gives an empty array, so RefreshPanel creates no buttons.
                return new ModulePathologies.HierarchyElement[0];
        }
    }

    /// <summary>
    /// Each lambda captures its own copy of index; the log line runs when the action is built, not
    /// when the button is clicked.
    /// </summary>
    private UnityEngine.Events.UnityAction GetAction(int state, int index)
    {
        switch (state)
        {
            case 0:
                Debug.Log("SetSessionType " + index);
                return () => SetSessionType(index);
            case 1:
                Debug.Log("SetCategory " + index);
                return () => SetCategory(index);
            case 2:
                Debug.Log("SetPathology " + index);
                return () => SetPathology(index);
            case 3:
                Debug.Log("SetWork " + index);
                return () => SetWork(index);
            case 4:
                Debug.Log("SetBodyRegion " + index);
                return () => SetBodyRegion(index);
            default:
                return null;
        }
    }

    private void SetSessionType(int index)
    {
        arborescence.SetSessionType(index);
        Debug.Log("SetSessionType : " + arborescence._sessionType.name);
    }

    private void SetCategory(int index)
    {
        arborescence.SetCategory(index);
        Debug.Log("SetCategory : " + arborescence._category.name);
    }

    private void SetPathology(int index)
    {
        arborescence.SetPathology(index);
        Debug.Log("SetPathology : " + arborescence._pathology.name);
    }

    private void SetWork(int index)
    {
        arborescence.SetWork(index);
        Debug.Log("SetWork : " + arborescence._work.name);
    }

    private void SetBodyRegion(int index)
    {
        arborescence.SetBodyRegion(index);
        Debug.Log("SetBodyRegion : " + arborescence._bodyRegion.name);
    }

    /// <summary>
    /// Only the deepest filled level is cleared, so while searching, the next Update shows that
    /// level's choices again.
    /// </summary>
    public void Previous()
    {
        if (arborescence._bodyRegion != null)
        {
            arborescence._bodyRegion = null;
        }
        else if (arborescence._work != null)
        {
            arborescence._work = null;
        }
        else if (arborescence._pathology != null)
        {
            arborescence._pathology = null;
        }
        else if (arborescence._category != null)
        {
            arborescence._category = null;
        }
        else
        {
            arborescence._sessionType = null;
        }
    }

    public void All()
    {
        _searching = false;
    }

    /// <summary>
    /// Setting searchingState to -1 makes the next Update rebuild the panel, whatever level it
    /// finds.
    /// </summary>
    public void Search()
    {
        _searching = true;
        arborescence.GoHome();
        searchingState = -1;
    }
}
