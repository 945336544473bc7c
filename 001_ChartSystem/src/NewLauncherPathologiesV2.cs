/*
 * Four-column picker for one session type's tree: categories, pathologies, works and body regions.
 * Each column is a list of toggles cloned from template_element and sharing one ToggleGroup.
 * OpenAssessments and OpenRehabilitations pick session type 0 or 1, reset every remembered index
 * and rebuild the category column. Turning a toggle on records its index and fills the column to
 * its right from the nodes at the remembered indexes. Turning all toggles off clears the columns
 * to the right, and each Clear method also clears the columns below it, so no stale toggles remain
 * further right.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Interface;
using ViveCodeImporter;

public class NewLauncherPathologiesV2 : MonoBehaviour
{
    public Transform content_categories;
    public Transform content_pathologies;
    public Transform content_works;
    public Transform content_bodyRegions;

    public GameObject template_element;

    /// <summary>
    /// The session type whose tree the columns show; every ToggleValueChanged method indexes into
    /// it.
    /// </summary>
    private ModulePathologies.SessionType _sessionType;

    /// <summary>
    /// -1 means nothing is chosen. These indexes outlive their column's toggles, so refilling a
    /// column re-selects the same position when it exists.
    /// </summary>
    private int index_category = -1;
    private int index_pathology = -1;
    private int index_work = -1;
    private int index_bodyRegion = -1;

    private List<Toggle> _toggles_categories = new List<Toggle>();
    private List<Toggle> _toggles_pathologies = new List<Toggle>();
    private List<Toggle> _toggles_works = new List<Toggle>();
    private List<Toggle> _toggles_bodyRegions = new List<Toggle>();

    public void OpenAssessments()
    {
        Debug.Log("OpenAssessments");

        index_category = -1;
        index_pathology = -1;
        index_work = -1;
        index_bodyRegion = -1;

        _sessionType = ModulePathologies.GetSessionTypes()[0];
        FillCategorySelector(_sessionType);

        gameObject.SetActive(true);
    }

    public void OpenRehabilitations()
    {
        Debug.Log("OpenRehabilitations");

        index_category = -1;
        index_pathology = -1;
        index_work = -1;
        index_bodyRegion = -1;

        _sessionType = ModulePathologies.GetSessionTypes()[1];
        FillCategorySelector(_sessionType);

        gameObject.SetActive(true);
    }

    private void ClearCategorySelector()
    {
        // Unity defers Destroy to the end of the frame, but the toggle list is cleared at once, so
        // index lookups see only the toggles created afterwards.
        for (int i = content_categories.childCount - 1; i >= 0; i--)
        {
            Destroy(content_categories.GetChild(i).gameObject);
        }
        _toggles_categories.Clear();
        ClearPathologySelector();
    }
    private void ClearPathologySelector()
    {
        for (int i = content_pathologies.childCount - 1; i >= 0; i--)
        {
            Destroy(content_pathologies.GetChild(i).gameObject);
        }
        _toggles_pathologies.Clear();
        ClearWorkSelector();
    }
    private void ClearWorkSelector()
    {
        for (int i = content_works.childCount - 1; i >= 0; i--)
        {
            Destroy(content_works.GetChild(i).gameObject);
        }
        _toggles_works.Clear();
        ClearBodyRegionSelector();
    }

    private void ClearBodyRegionSelector()
    {
        for (int i = content_bodyRegions.childCount - 1; i >= 0; i--)
        {
            Destroy(content_bodyRegions.GetChild(i).gameObject);
        }
        _toggles_bodyRegions.Clear();
    }

    private void FillCategorySelector(ModulePathologies.SessionType sessionType)
    {
        ClearCategorySelector();

        foreach (var category in sessionType.GetCategories())
        {
            GameObject go = Instantiate(template_element, content_categories);
            go.name = GetTranslation(category.name);
            go.transform.Find("Text").GetComponent<Text>().text = GetTranslation(category.name);

            Toggle toggle = go.GetComponent<Toggle>();
            // Sharing the parent's ToggleGroup keeps at most one toggle per column on; the group
            // must already exist on the content object.
            toggle.group = content_categories.GetComponent<ToggleGroup>();

            // Setting isOn below also fires this listener, so a restored selection cascades into
            // filling the next column.
            toggle.onValueChanged.AddListener(delegate
            {
                ToggleValueChanged_Category();
            });

            _toggles_categories.Add(toggle);

            Debug.Log("New category : " + category.name);
        }

        // Both Open methods reset index_category to -1 just before calling here, so no category is
        // pre-selected on opening.
        if (index_category != -1)
            _toggles_categories[index_category].isOn = true;
    }

    private void FillPathologySelector(ModulePathologies.SessionType.Category category)
    {
        ClearPathologySelector();

        foreach (var pathology in category.GetPathologies())
        {
            GameObject go = Instantiate(template_element, content_pathologies);
            go.name = GetTranslation(pathology.name);
            go.transform.Find("Text").GetComponent<Text>().text = GetTranslation(pathology.name);

            Toggle toggle = go.GetComponent<Toggle>();
            toggle.group = content_pathologies.GetComponent<ToggleGroup>();

            toggle.onValueChanged.AddListener(delegate
            {
                ToggleValueChanged_Pathology();
            });

            _toggles_pathologies.Add(toggle);
        }

        // Example: pathology 2 was chosen, then another category with three pathologies is picked.
        // Its third toggle is turned on, and the works column fills for it. With only two
        // pathologies nothing is selected here.
        if (index_pathology != -1 && index_pathology < _toggles_pathologies.Count)
            _toggles_pathologies[index_pathology].isOn = true;
    }


    private void FillWorkSelector(ModulePathologies.SessionType.Category.Pathology pathology)
    {
        ClearWorkSelector();

        foreach (var work in pathology.GetWorks())
        {
            GameObject go = Instantiate(template_element, content_works);
            go.name = GetTranslation(work.name);
            go.transform.Find("Text").GetComponent<Text>().text = GetTranslation(work.name);

            Toggle toggle = go.GetComponent<Toggle>();
            toggle.group = content_works.GetComponent<ToggleGroup>();

            toggle.onValueChanged.AddListener(delegate
            {
                ToggleValueChanged_Work();
            });

            _toggles_works.Add(toggle);
        }

        if (index_work != -1 && index_work < _toggles_works.Count)
            _toggles_works[index_work].isOn = true;
    }

    private void FillBodyRegionSelector(ModulePathologies.SessionType.Category.Pathology.Work work)
    {
        ClearBodyRegionSelector();

        foreach (var bodyRegion in work.GetBodyRegions())
        {
            GameObject go = Instantiate(template_element, content_bodyRegions);
            go.name = GetTranslation(bodyRegion.name);
            go.transform.Find("Text").GetComponent<Text>().text = GetTranslation(bodyRegion.name);

            Toggle toggle = go.GetComponent<Toggle>();
            toggle.group = content_bodyRegions.GetComponent<ToggleGroup>();

            toggle.onValueChanged.AddListener(delegate
            {
                ToggleValueChanged_BodyRegion();
            });

            _toggles_bodyRegions.Add(toggle);
        }

        if (index_bodyRegion != -1 && index_bodyRegion < _toggles_bodyRegions.Count)
            _toggles_bodyRegions[index_bodyRegion].isOn = true;
    }

    /// <summary>
    /// With a ToggleGroup, switching toggles raises this for both the one turned off and the one
    /// turned on. Rescanning for the first toggle that is on makes both calls settle on the new
    /// one.
    /// </summary>
    public void ToggleValueChanged_Category()
    {
        index_category = -1;

        for (int i = 0; i < _toggles_categories.Count; i++)
        {
            if (_toggles_categories[i].isOn)
            {
                index_category = i;
                break;
            }
        }

        if (index_category != -1)
        {
            FillPathologySelector(_sessionType.GetCategories()[index_category]);
        }
        else
        {
            ClearPathologySelector();
        }
    }

    public void ToggleValueChanged_Pathology()
    {
        index_pathology = -1;

        for (int i = 0; i < _toggles_pathologies.Count; i++)
        {
            if (_toggles_pathologies[i].isOn)
            {
                index_pathology = i;
                break;
            }
        }

        if (index_pathology != -1)
        {
            // Relies on index_category being set, because this column is only filled after a
            // category was chosen.
            FillWorkSelector(_sessionType.GetCategories()[index_category].GetPathologies()[index_pathology]);
        }
        else
        {
            ClearWorkSelector();
        }
    }

    public void ToggleValueChanged_Work()
    {
        index_work = -1;

        for (int i = 0; i < _toggles_works.Count; i++)
        {
            if (_toggles_works[i].isOn)
            {
                index_work = i;
                break;
            }
        }

        if (index_work != -1)
        {
            FillBodyRegionSelector(_sessionType.GetCategories()[index_category].GetPathologies()[index_pathology].GetWorks()[index_work]);
        }
        else
        {
            ClearBodyRegionSelector();
        }
    }

    /// <summary>
    /// Only records the choice; body regions are the last column, so nothing further is filled.
    /// </summary>
    public void ToggleValueChanged_BodyRegion()
    {
        index_bodyRegion = -1;

        for (int i = 0; i < _toggles_bodyRegions.Count; i++)
        {
            if (_toggles_bodyRegions[i].isOn)
            {
                index_bodyRegion = i;
                break;
            }
        }
    }

    /// <summary>
    /// When I2 Localization has no such term, falls back to the raw term and logs it, so
    /// untranslated names still display.
    /// </summary>
    private string GetTranslation(string term)
    {
        if (LocalizationManager.GetTermsList().Contains(term))
        {
            return LocalizationManager.GetTermTranslation(term);
        }
        Debug.Log("Not localized term : " + term);
        return term;
    }
}
