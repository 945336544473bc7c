using UnityEngine;

/// <summary>
/// The chart panel of a session choice: CurrentModuleGO is the shown module's object, named by the
/// module Id (null when none is shown).
/// </summary>
public class ChartPanelScript : MonoBehaviour
{
    public GameObject CurrentModuleGO;
}
