using Interface;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chart panel of a session choice: CurrentModuleGO is the shown module's object, named by the
/// module Id (null when none is shown).
/// </summary>
public class ChartPanelScript : MonoBehaviour
{
    public GameObject CurrentModuleGO;

    /// <summary>
    /// The shown module is the one of the last ticked session in the panel's session list, as
    /// LoadParams takes it; its object is kept under graph_modulesContent.
    /// </summary>
    void Update()
    {
        string moduleId = null;
        foreach (Transform child in InterfaceManager.singleton.graph_sessionContent.transform)
        {
            if (child.GetComponent<Toggle>().isOn)
            {
                moduleId = child.GetComponent<SessionDebug>().session.SelectedModuleID;
            }
        }

        if (moduleId == null)
        {
            CurrentModuleGO = null;
        }
        else if (CurrentModuleGO == null || CurrentModuleGO.name != moduleId)
        {
            Transform modules = InterfaceManager.singleton.graph_modulesContent.transform;
            Transform shown = modules.Find(moduleId);
            CurrentModuleGO = shown != null ? shown.gameObject : new GameObject(moduleId);
            CurrentModuleGO.transform.SetParent(modules);
        }
    }
}
