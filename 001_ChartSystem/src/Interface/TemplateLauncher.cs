/*
 * Lists the templates a LaunchModule offers as toggle buttons and previews the parameters of the
 * chosen one. Open stores the caller, rebuilds one button per path from GetTemplatesList, then
 * calls LoadScrollView. A button's position in gameObjects is the index later passed to
 * GetTemplatePath and UseTemplate. LoadScrollView imports the first toggled template's
 * CommunicationSettings and shows its parameters sorted by localized name. Launch and Cancel both
 * clear the caller and hide the panel; Launch passes -1 to UseTemplate when no button is on.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class TemplateLauncher : MonoBehaviour
    {
        /// <summary>
        /// Set by Open and cleared by Launch and Cancel; Launch only calls UseTemplate while it is
        /// set.
        /// </summary>
        private LaunchModule _launchModuleCaller;

        /// <summary>
        /// Same order as GetTemplatesList, so a button's index here is its template index.
        /// </summary>
        List<GameObject> gameObjects = new List<GameObject>();
        public GameObject prefab_Button;
        public GameObject prefab_element;

        public GameObject content;
        public GameObject content_Button;

        public void Open(LaunchModule caller)
        {
            _launchModuleCaller = caller;

            // Load Scrollview of Template List
            for (int i = content_Button.transform.childCount - 1; i >= 0; i--)
            {
                // Old buttons are destroyed before new ones are added, and gameObjects is cleared
                // below so it holds only the new set.
                var child = content_Button.transform.GetChild(i).gameObject;
                Destroy(child);
            }

            gameObjects.Clear();
            foreach (var templatePath in _launchModuleCaller.GetTemplatesList())
            {
                // Create Button
                var button = Instantiate(prefab_Button, content_Button.transform);
                button.SetActive(true);

                // Drops the ".json" suffix and splits on ';'. For example "a;Nom;Name.json" gives
                // ["a","Nom","Name"]: French shows the second-to-last part "Nom", any other
                // language shows the last part "Name". A French label therefore needs at least two
                // parts.
                string[] splitted = templatePath.Substring(0, templatePath.Length - ".json".Length).Split(';');
                button.transform.GetChild(0).GetComponent<Text>().text = (splitted[splitted.Length - (LocalizationManager.CurrentLanguage == "French" ? 2 : 1)]);

                gameObjects.Add(button);
            }

            LoadScrollView();
        }

        public void LoadScrollView()
        {
            // Clear List
            for (int i = 0; i < content.transform.childCount; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so childCount does not
                // shrink during this loop and every old row is reached.
                Destroy(content.transform.GetChild(i).gameObject);
            }

            CommunicationSettings selectedTemplateSetting = null;
            // -1 means no toggle is on; otherwise the first button that is on wins.
            int index = -1;
            int indexGM = 0;
            foreach (var go in gameObjects)
            {
                Toggle toggle = go.GetComponent<Toggle>();
                if (toggle.isOn)
                {
                    index = indexGM;
                    break;
                }
                indexGM++;
            }

            // If not default
            if (index != -1)
            {
                selectedTemplateSetting = CommunicationManager.ImportClass(_launchModuleCaller.GetTemplatePath(index), typeof(CommunicationSettings), false) as CommunicationSettings;
            }

            // Null when nothing is selected or the import returns nothing; in that case only
            // "Error" is logged and the list stays empty.
            if (selectedTemplateSetting != null)
            {
                List<AParameter> parameters = new List<AParameter>(selectedTemplateSetting.Settings.SessionParametersManager.ParameterManager.Parameters.Values);
                Debug.Log(parameters.Count + " parameters found.");

                Debug.Log(selectedTemplateSetting.SelectedModule);

                // Order list per Name
                parameters.Sort(delegate (AParameter x, AParameter y)
                {
                    // Sorts by the name in the current language using string.CompareTo.
                    return x.Name[LocalizationManager.CurrentLanguage].CompareTo(y.Name[LocalizationManager.CurrentLanguage]);
                });

                int colorIndex = 0;
                foreach (var parameter in parameters)
                {
                    // Skipped rows do not advance colorIndex, so the stripes alternate over the
                    // visible rows only.
                    if (parameter.ParamType == AParameter.Type.RESULTPARAMETER)
                        continue;

                    // Instance a Item
                    var go = Instantiate(prefab_element, content.transform);
                    // Even rows are 95% grey and odd rows 90%. Scaling white also scales alpha,
                    // which is why alpha is reset to 1.
                    Color color = Color.white * (colorIndex % 2 == 0 ? 0.95f : 0.9f);
                    color.a = 1f;

                    go.GetComponent<Image>().color = color;

                    colorIndex++;

                    var itemLabelTitle = parameter.Name[LocalizationManager.CurrentLanguage];
                    var itemLabelValue = InterfaceManager.FormatedString(InterfaceManager.GetStringFromParameter(parameter));

                    Debug.Log("Parameter " + parameter.Name["French"]);

                    // Set Up
                    go.transform.GetChild(0).GetComponent<Text>().text = itemLabelTitle;
                    // The prefab must have the title Text as child 0 and the value Text as child
                    // 1.
                    go.transform.GetChild(1).GetComponent<Text>().text = itemLabelValue;
                }
            }
            else
            {
                Debug.Log("Error");
            }
        }

        public void Launch()
        {
            if (_launchModuleCaller != null)
            {
                int index = -1;
                int indexGM = 0;
                // This loop does not break, so if several toggles are on the last one is used; if
                // none is on, -1 is passed.
                foreach (var go in gameObjects)
                {
                    Toggle toggle = go.GetComponent<Toggle>();
                    if (toggle.isOn)
                    {
                        index = indexGM;
                    }
                    indexGM++;
                }

                _launchModuleCaller.UseTemplate(index);
                _launchModuleCaller = null;
            }

            // The panel is hidden even when there was no caller.
            gameObject.SetActive(false);
        }

        public void Cancel()
        {
            _launchModuleCaller = null;
            gameObject.SetActive(false);
        }
    }
}
