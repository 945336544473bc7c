/*
 * Fills one row of an update list from fields set before Start. serverSetupName is split on '_':
 * part 1 is the software name and part 2, with ".exe" removed, is the server version. For example
 * "x_App_1.2.exe" shows "App" and "1.2", so the name needs at least three parts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateElement : MonoBehaviour
{
    public Toggle toggle_isActive;
    public Text label_softwareName;
    public Text label_softwareVersion;
    public Text label_serverVersion;
    public Slider slider_progression;

    public string path;
    public string currentVersion;
    public string serverSetupName;

    // Use this for initialization
    void Start()
    {
        // Set Infos
        toggle_isActive.isOn = true;

        string[] splitted = serverSetupName.Split('_');

        label_softwareName.text = splitted[1];
        label_softwareVersion.text = currentVersion;
        label_serverVersion.text = splitted[2].Replace(".exe", string.Empty);
    }
}
