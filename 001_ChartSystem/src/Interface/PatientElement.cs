/*
 * Shows a patient's name as "last first" in a list entry and, on click, selects only the first
 * mini panel, makes this entry's patient the current patient and calls LoadSessions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class PatientElement : MonoBehaviour
    {
        public Patient patient;

        public Button button;
        public Text text;

        // Start is called before the first frame update
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
            // Rebuilt every frame, so name changes appear without a refresh call.
            text.text = patient.UserInformations.LastName + " " + patient.UserInformations.FirstName;
        }

        public void OnClick()
        {
            for (int i = 0; i < InterfaceManager.singleton.miniPanels.Length; i++)
            {
                // Passes true only for index 0, so every other panel is deselected.
                InterfaceManager.singleton.miniPanels[i].selectPanel(i == 0);
            }

            InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient = patient;
            InterfaceManager.singleton.LoadSessions();
        }
    }
}
