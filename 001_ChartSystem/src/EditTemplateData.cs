/*
 * Lets the user edit the localized template name and comment shared by a set of template files.
 * Open loads each file into a CommunicationSettings and shows the first one's text. Validate
 * copies the edited text into every loaded object and exports each one back to its own file. Open
 * must run before Validate, because templates and communicationSettings are paired index by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EditTemplateData : MonoBehaviour
{
    public InputField name;
    public InputField content;
    System.IO.FileInfo[] templates;

    private List<CommunicationSettings> communicationSettings = new List<CommunicationSettings>();

    public void Open(System.IO.FileInfo[] templateFiles)
    {
        templates = templateFiles;
        communicationSettings.Clear();

        foreach (System.IO.FileInfo file in templates)
        {
            communicationSettings.Add(CommunicationManager.ImportClass(file.FullName, typeof(CommunicationSettings)) as CommunicationSettings);
        }

        // Only element 0 is shown, so Open needs at least one file. When the current language is
        // "French", the French name and the comment field are used; any other language uses the
        // English fields.
        name.text = I2.Loc.LocalizationManager.CurrentLanguage == "French" ? communicationSettings[0].templateNameFR : communicationSettings[0].templateNameEN;
        content.text = I2.Loc.LocalizationManager.CurrentLanguage == "French" ? communicationSettings[0].comment : communicationSettings[0].commentEN;
        gameObject.SetActive(true);
    }

    public void Validate()
    {
        for (int i = 0; i < communicationSettings.Count; i++)
        {
            if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
            {
                communicationSettings[i].templateNameFR = name.text;
            }
            else
            {
                communicationSettings[i].templateNameEN = name.text;
            }

            if (I2.Loc.LocalizationManager.CurrentLanguage == "French")
            {
                communicationSettings[i].comment = content.text;
            }
            else
            {
                communicationSettings[i].commentEN = content.text;
            }
            
            // Written indented; ExportClass still encrypts it when encryption is on, unless the
            // path contains Input.json or Output.json.
            CommunicationManager.ExportClass(templates[i].FullName, communicationSettings[i], true);
        }
    }
}
