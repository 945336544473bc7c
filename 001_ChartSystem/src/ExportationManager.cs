using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Export options of the scene: CSVType picks the CSV delimiter, option 0 ";" and any other ",".
/// </summary>
public class ExportationManager : MonoBehaviour
{
    public Dropdown CSVType;
}
