/*
 * Drives a five-level drill-down picker over the ModulePathologies hierarchy: session type,
 * category, pathology, work, then body region. It shows the choice in two linked views: a row of
 * dropdowns with matching buttons, and a selection panel of clickable tiles. Tile clicks go
 * through the Set methods and dropdown changes through the OnChange methods. Both reach the Update
 * methods, which clear every deeper level and its rebuild flag. Each frame, Update refills the
 * dropdown and tiles of any level that is flagged for rebuild and whose parent is chosen. Dropdown
 * option 0 is a leading "All" entry, so element i of a level sits at option i + 1.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ModulePathologies;
using System;
using System.Collections.Generic;
using I2.Loc;

public class Arborescence : MonoBehaviour
{
    [Serializable]
    public class SpriteClass {
        public string name;
        public Sprite sprite;
    }

    public Dropdown dropdown_sessionType;
    public Dropdown dropdown_category;
    public Dropdown dropdown_pathology;
    public Dropdown dropdown_work;
    public Dropdown dropdown_bodyRegion;

    public Button button_sessionType;
    public Button button_category;
    public Button button_pathology;
    public Button button_work;
    public Button button_bodyRegion;

    public Text buttonLabel_sessionType;
    public Text buttonLabel_category;
    public Text buttonLabel_pathology;
    public Text buttonLabel_work;
    public Text buttonLabel_bodyRegion;

    private string _hashCode = String.Empty;

    /// <summary>
    /// These hold the current choice, one field per level. A non-null level implies every level
    /// above it is non-null, and Update restores that each frame.
    /// </summary>
    [HideInInspector]
    public SessionType _sessionType;
    [HideInInspector]
    public SessionType.Category _category;
    [HideInInspector]
    public SessionType.Category.Pathology _pathology;
    [HideInInspector]
    public SessionType.Category.Pathology.Work _work;
    [HideInInspector]
    public SessionType.Category.Pathology.Work.BodyRegion _bodyRegion;

    /// <summary>
    /// There is one flag per level. False means that level's dropdown options and panel tiles are
    /// rebuilt on the next Update. Any change to a level resets the flags of all deeper levels.
    /// </summary>
    private bool _initializedSessionTypes = false;
    private bool _initializedCategories = false;
    private bool _initializedPathologies = false;
    private bool _initializedWorks = false;
    private bool _initializedBodyRegions = false;
    private bool _isSearching = true;

    /// <summary>
    /// Selection changes, search toggles, GoHome and Previous set this flag; nothing in this class
    /// resets it.
    /// </summary>
    public bool isValueChanged = false;

    public GameObject selectionPanel;
    public GameObject selectionPanel_buttonPrevious;
    public Transform content;
    public GameObject template;

    public InputField SearchInputField;

    /// <summary>
    /// Tile images are matched by suffix of the selection path key plus the element name, and the
    /// first matching entry in the list wins.
    /// </summary>
    public List<SpriteClass> spriteClasses = new List<SpriteClass>();

    // Start is called before the first frame update
    void Start()
    {
        Search();
    }

    void OnEnable()
    {
        // After resetting to the top level with the panel open, Update is called directly so the
        // session type options, tiles and labels are built at once rather than on the next frame.
        GoHomeAndSearch();
        Update();
    }


    // Update is called once per frame
    void Update()
    {
        // Coherence pour art
        if (_sessionType == null)
        {
            // Clearing everything below a null level keeps the chain consistent. For example, a
            // stale work with no pathology is dropped before any rebuild or label reads it.
            _category = null;
            _pathology = null;
            _work = null;
            _bodyRegion = null;
        }
        else if (_category == null)
        {
            _pathology = null;
            _work = null;
            _bodyRegion = null;
        }
        else if (_pathology == null)
        {
            _work = null;
            _bodyRegion = null;
        }

        else if (_work == null)
        {
            _bodyRegion = null;
        }

        // Initialisation des dropdown
        if (!_initializedSessionTypes)
        {
            // The flag becomes true only if the dropdown filled without throwing. A failure leaves
            // it false, so the level is retried next frame, while the panel is rebuilt either way.
            _initializedSessionTypes = InitializeDropdown(dropdown_sessionType, ModulePathologies.GetSessionTypesNames(), 0);
            InitializePanel(ModulePathologies.GetSessionTypes());
        }
        if (!_initializedCategories && _sessionType != null)
        {
            // Several levels can rebuild in the same frame. Each InitializePanel call replaces the
            // tiles, so the deepest level rebuilt is the one left showing.
            _initializedCategories = InitializeDropdown(dropdown_category, _sessionType.GetCategoriesNames(), 0);
            InitializePanel(_sessionType.GetCategories());
        }

        if (!_initializedPathologies && _category != null)
        {
            _initializedPathologies = InitializeDropdown(dropdown_pathology, _category.GetPathologiesNames(), 0);
            InitializePanel(_category.GetPathologies());
        }
        if (!_initializedWorks && _pathology != null)
        {
            _initializedWorks = InitializeDropdown(dropdown_work, _pathology.GetWorksNames(), 0);
            InitializePanel(_pathology.GetWorks());
        }
        if (!_initializedBodyRegions && _work != null)
        {
            _initializedBodyRegions = InitializeDropdown(dropdown_bodyRegion, _work.GetBodyRegionsNames(), 0);
            InitializePanel(_work.GetBodyRegions());
        }

        // Rendering
        selectionPanel_buttonPrevious.gameObject.SetActive(_sessionType != null);
        button_sessionType.gameObject.SetActive(true);

        // A level's button appears only when its parent is chosen and has at least one child. For
        // example, a work with zero body regions hides the body region button.
        button_category.gameObject.SetActive((_sessionType != null) && (_sessionType.GetCategories().Length > 0));
        button_pathology.gameObject.SetActive((_category != null) && (_category.GetPathologies().Length > 0));
        button_work.gameObject.SetActive((_pathology != null) && (_pathology.GetWorks().Length > 0));
        button_bodyRegion.gameObject.SetActive((_work != null) && (_work.GetBodyRegions().Length > 0));

        // All five buttons are disabled while the selection panel is open, so picking happens
        // through the tiles.
        button_sessionType.interactable = !selectionPanel.activeSelf;
        button_category.interactable = !selectionPanel.activeSelf;
        button_pathology.interactable = !selectionPanel.activeSelf;
        button_work.interactable = !selectionPanel.activeSelf;
        button_bodyRegion.interactable = !selectionPanel.activeSelf;

        // Each label mirrors the selected option text, meaning "All" (translated when a term
        // exists) or the chosen element. Each dropdown's value must index an existing option.
        buttonLabel_sessionType.text = dropdown_sessionType.options[dropdown_sessionType.value].text;
        buttonLabel_category.text = dropdown_category.options[dropdown_category.value].text;
        buttonLabel_pathology.text = dropdown_pathology.options[dropdown_pathology.value].text;
        buttonLabel_work.text = dropdown_work.options[dropdown_work.value].text;
        buttonLabel_bodyRegion.text = dropdown_bodyRegion.options[dropdown_bodyRegion.value].text;

        _hashCode = ModulePathologies.GetPathologieHashCode(_sessionType, _category, _pathology, _work, _bodyRegion);
    }

    public void SearchingByNameChanged()
    {
        isValueChanged = true;
    }

    public void PressSearchingByNameButton()
    {
        // This toggles the search field. When it opens, the field is emptied and focused so typing
        // goes straight into it.
        SearchInputField.gameObject.SetActive(!SearchInputField.gameObject.activeSelf);
        if (SearchInputField.gameObject.activeSelf)
        {
            SearchInputField.text = String.Empty;
            SearchInputField.Select();
            SearchInputField.ActivateInputField();
        }
        isValueChanged = true;
    }

    /// <summary>
    /// Clears every level and flag so the next Update refills the session type level. Setting the
    /// dropdown to 0 selects "All". The panel state is left as it is.
    /// </summary>
    public void GoHome()
    {
        _sessionType = null;
        _category = null;
        _pathology = null;
        _work = null;
        _bodyRegion = null;

        _initializedSessionTypes = false;
        _initializedCategories = false;
        _initializedPathologies = false;
        _initializedWorks = false;
        _initializedBodyRegions = false;

        dropdown_sessionType.value = 0;

        isValueChanged = true;
    }

    public void GoHomeAndSearch()
    {
        GoHome();
        _isSearching = true;
        selectionPanel.SetActive(true);
        SearchInputField.gameObject.SetActive(false);
    }

    public void Search()
    {
        _isSearching = true;
        selectionPanel.SetActive(true);
    }

    /// <summary>
    /// index names the first level to clear, and clearing cascades downward: 0 session type, 1
    /// category, 2 pathology, 3 work, 4 body region. For example, index 2 clears pathology, work
    /// and body region and keeps the upper two, so the next Update shows the pathology tiles. Above
    /// 4 nothing is cleared and the panel still opens.
    /// </summary>
    public void ReturnToAndSearch(int index)
    {
        SearchInputField.gameObject.SetActive(false);
        if (index <= 4)
        {
            _bodyRegion = null;
            _initializedBodyRegions = false;
        }
        if (index <= 3)
        {
            _work = null;
            _initializedWorks = false;
        }
        if (index <= 2)
        {
            _pathology = null;
            _initializedPathologies = false;
        }
        if (index <= 1)
        {
            _category = null;
            _initializedCategories = false;
        }
        if (index <= 0)
        {
            _sessionType = null;
            _initializedSessionTypes = false;
        }
        _isSearching = true;
        selectionPanel.SetActive(true);
    }

    /// <summary>
    /// Initialise le dropdown
    /// </summary>
    /// <param name="dropdown"></param>
    /// <param name="keys"></param>
    /// <param name="value"></param>
    private bool InitializeDropdown(Dropdown dropdown, List<string> keys, int value = 0)
    {
        try
        {
            dropdown.ClearOptions();
            List<string> options = new List<string>();
            if ((LocalizationManager.GetTermsList()).Contains("All"))
            {
                options.Add(LocalizationManager.GetTermTranslation("All"));
            }
            else
            {
                options.Add("All");
            }
            foreach (string key in keys)
            {
                if (LocalizationManager.GetTermsList().Contains(key))
                {
                    options.Add(LocalizationManager.GetTermTranslation(key));
                }
                else
                {
                    options.Add(key);
                }
            }
            dropdown.AddOptions(options);
            dropdown.value = 0;
            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Array overload with the same option building, translation and failure behaviour as the List
    /// version.
    /// </summary>
    private bool InitializeDropdown(Dropdown dropdown, string[] keys, int value = 0)
    {
        try
        {
            dropdown.ClearOptions();
            List<string> options = new List<string>();
            if ((LocalizationManager.GetTermsList()).Contains("All"))
            {
                options.Add(LocalizationManager.GetTermTranslation("All"));
            }
            else
            {
                options.Add("All");
            }
            foreach (string key in keys)
            {
                if (LocalizationManager.GetTermsList().Contains(key))
                {
                    options.Add(LocalizationManager.GetTermTranslation(key));
                }
                else
                {
                    options.Add(key);
                }
            }
            dropdown.AddOptions(options);
            dropdown.value = 0;
            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }

    public void InitializePanel(HierarchyElement[] hierarchyElements)
    { 
        // Going back to front with DestroyImmediate keeps child indices valid while children
        // disappear. It also removes the old tiles before new ones are laid out.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(content.GetChild(i).gameObject);
        }
        // An empty level closes the panel, as with a pathology that has no works. The choice then
        // ends at its parent.
        if (hierarchyElements.Length == 0)
        {
            selectionPanel.SetActive(false);
        }
        
        for (int i = 0; i < hierarchyElements.Length; i++)
        {
            GameObject go = Instantiate(template, content);
            // Tiles show the raw element name, unlike the dropdown options, which go through
            // localization.
            string textKey = hierarchyElements[i].GetName();
            Debug.Log("Add element : " + hierarchyElements[i].GetName() + " -> "+ textKey);

            Text text = go.transform.Find("Text").GetComponent<Text>();
            if (text == null)
            {
                Debug.Log("ERROR : Can't set text for " + hierarchyElements[i].name + " : " + textKey);
            }
            else
            {
                Debug.Log("Set text for " + hierarchyElements[i].name + " : " + textKey);
                text.text = textKey;
            }

            Debug.Log("Get image for : " + GetPathologieHashCode() + "." + hierarchyElements[i].name);
            // The key is the current path key, a dot, then the element name. Any entry whose name
            // is a suffix of that key matches, so entries that are more specific must come earlier
            // in the list than broader ones.
            SpriteClass sc = spriteClasses.Find(x => (GetPathologieHashCode() + "." + hierarchyElements[i].name).EndsWith(x.name));
            if (sc != null)
            {
                Debug.Log("Set image");
                go.transform.Find("ImageContainer/Image").GetComponent<Image>().sprite = sc.sprite;
                go.transform.Find("ImageContainer/Image").GetComponent<Image>().enabled = true;
            }
            else
            {
                go.transform.Find("ImageContainer/Image").GetComponent<Image>().enabled = false;
            }

            Button button = go.GetComponent<Button>();
            // The click action captures i, the element's position in its level array. The Set
            // methods use i as the array index and i + 1 as the dropdown option.
            button.onClick.AddListener(GetAction(hierarchyElements[i], i));
        }
        // Forces the layout of the content's parent to recompute now, so the new tiles are sized
        // this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(content.parent.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Steps back by clearing only the deepest chosen level and its flag, so the next Update shows
    /// that level's choices again. With nothing chosen, it closes the panel instead.
    /// </summary>
    public void Previous()
    {
        if (_bodyRegion != null)
        {
            _bodyRegion = null;
            _initializedBodyRegions = false;
        }
        else if (_work != null)
        {
            _work = null;
            _initializedWorks = false;
        }
        else if (_pathology != null)
        {
            _pathology = null;
            _initializedPathologies = false;
        }
        else if (_category != null)
        {
            _category = null;
            _initializedCategories = false;
        }
        else if (_sessionType != null)
        { 
            _sessionType = null;
            _initializedSessionTypes = false;
        }
        else 
        {
            selectionPanel.SetActive(false);
        }
        isValueChanged = true;
    }

    /// <summary>
    /// The setter is chosen by exact runtime type, so a subclass of a level type gets no action and
    /// null is returned.
    /// </summary>
    private UnityAction GetAction(HierarchyElement element, int index)
    {
        if (element.GetType() == typeof(SessionType))
        {
            Debug.Log("SetSessionType " + index);
            return () => SetSessionType(index);
        }
        else if (element.GetType() == typeof(SessionType.Category))
        {
            Debug.Log("SetCategory " + index);
            return () => SetCategory(index);
        }
        else if (element.GetType() == typeof(SessionType.Category.Pathology))
        {
            Debug.Log("SetPathology " + index);
            return () => SetPathology(index);
        }
        else if (element.GetType() == typeof(SessionType.Category.Pathology.Work))
        {
            Debug.Log("SetWork " + index);
            return () => SetWork(index);
        }
        else if (element.GetType() == typeof(SessionType.Category.Pathology.Work.BodyRegion))
        {
            Debug.Log("SetBodyRegion " + index);
            return () => SetBodyRegion(index);
        }
        return null;
    }

    public string GetPathologieHashCode()
    {
        return ModulePathologies.GetPathologieHashCode(_sessionType, _category, _pathology, _work, _bodyRegion);
    }

    public void SetSessionType(int index)
    {
        if (dropdown_sessionType)
        {
            // The tile index maps to the dropdown past "All". For example, the third session type,
            // index 2, selects option 3.
            dropdown_sessionType.value = index + 1;
        }
        UpdateSessionType(ModulePathologies.GetSessionTypes()[index]);
    }

    public void SetCategory(int index)
    {
        if (dropdown_category)
        {
            dropdown_category.value = index + 1;
        }
        UpdateCategory(_sessionType.GetCategories()[index]);
    }

    public void SetPathology(int index)
    {
        if (dropdown_pathology)
        {
            dropdown_pathology.value = index + 1;
        }
        UpdatePathology(_category.GetPathologies()[index]);
    }

    public void SetWork(int index)
    {
        if (dropdown_work)
        {
            dropdown_work.value = index + 1;
        }
        UpdateWork(_pathology.GetWorks()[index]);
    }

    public void SetBodyRegion(int index)
    {
        if (dropdown_bodyRegion)
        {
            dropdown_bodyRegion.value = index + 1;
        }
        UpdateBodyRegion(_work.GetBodyRegions()[index]);
        // Body region is the last level, so choosing one ends the drill-down and closes the panel.
        selectionPanel.SetActive(false);
    }

    public void OnChangeSessionType()
    {
        // This is the inverse of the tile mapping: option 0 ("All") clears the level, and option n
        // picks element n - 1.
        UpdateSessionType(dropdown_sessionType.value == 0 ? null : ModulePathologies.GetSessionTypes()[dropdown_sessionType.value - 1]);
    }

    public void OnChangeCategory()
    {
        // A non-"All" choice needs the parent level set, as it is indexed into directly.
        UpdateCategory(dropdown_category.value == 0 ? null : _sessionType.GetCategories()[dropdown_category.value - 1]);
    }

    public void OnChangePathology()
    {
        UpdatePathology(dropdown_pathology.value == 0 ? null : _category.GetPathologies()[dropdown_pathology.value - 1]);
    }

    public void OnChangeWork()
    {
        UpdateWork(dropdown_work.value == 0 ? null : _pathology.GetWorks()[dropdown_work.value - 1]);
    }

    public void OnChangeBodyRegion()
    {
        UpdateBodyRegion(dropdown_bodyRegion.value == 0 ? null : _work.GetBodyRegions()[dropdown_bodyRegion.value - 1]);
    }

    public void UpdateSessionType(SessionType sessionType)
    {
        // Re-choosing the current value changes nothing. Otherwise every deeper level and its flag
        // are reset, so the next Update rebuilds the category dropdown and tiles.
        if (sessionType != _sessionType)
        {
            isValueChanged = true;
            _sessionType = sessionType;
            _category = null;
            _pathology = null;
            _work = null;
            _bodyRegion = null;
            _initializedCategories = false;
            _initializedPathologies = false;
            _initializedWorks = false;
            _initializedBodyRegions = false;
        }
    }

    public void UpdateCategory(SessionType.Category category)
    {
        // Same cascade as UpdateSessionType, starting one level lower.
        if (category != _category)
        {
            isValueChanged = true;
            _category = category;
            _pathology = null;
            _work = null;
            _bodyRegion = null;
            _initializedPathologies = false;
            _initializedWorks = false;
            _initializedBodyRegions = false;
        }
    }

    public void UpdatePathology(SessionType.Category.Pathology pathology)
    {
        if (pathology != _pathology)
        {
            isValueChanged = true;
            _pathology = pathology;
            _work = null;
            _bodyRegion = null;
            _initializedWorks = false;
            _initializedBodyRegions = false;
        }
    }

    public void UpdateWork(SessionType.Category.Pathology.Work work)
    {
        if (work != _work)
        {
            isValueChanged = true;
            _work = work;
            _bodyRegion = null;
            _initializedBodyRegions = false;
        }
    }

    public void UpdateBodyRegion(SessionType.Category.Pathology.Work.BodyRegion bodyRegion)
    {
        // Last level, so there is nothing deeper to reset or rebuild.
        if (bodyRegion != _bodyRegion)
        {
            isValueChanged = true;
            _bodyRegion = bodyRegion;
        }
    }
}
