using System;
using System.Collections.Generic;

/// <summary>
/// The launcher's global settings, GPManager.GlobalSettings, saved whole as &lt;GPData&gt;/Settings.json.
/// </summary>
[Serializable]
public class GPManagerSettings
{
    /// <summary>
    /// Password rule for new and changed passwords; the admin dropdown lists the levels in this order.
    /// </summary>
    public enum Strength
    {
        Standard = 0,
        Strong = 1
    }

    public string language = "English";
    public int dateFormatIndex = 0;
    public bool showNotInstalledModules = true;

    /// <summary>
    /// Folders holding the module builds, each as &lt;path&gt;/&lt;Package&gt;/&lt;Package&gt;.exe.
    /// </summary>
    public List<string> ModulesLocationPaths = new List<string>();

    public string PractionnerIDRemembered = string.Empty;

    public Strength passwordStrength = Strength.Standard;
    public bool blockUserCreation = false;
    public bool accountLockout = false;
    public bool automaticLogout = false;

    /// <summary>
    /// The practitioner's logo printed on PDF reports.
    /// </summary>
    public string logoPath = string.Empty;
    public bool automaticFileOpening = true;
}
