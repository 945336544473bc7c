/*
 * A collapsible side-menu section. Every frame it shows only the selected button's panel while the
 * section is selected, and it stacks its buttons vertically with room for an expandable patient
 * list below button contentIndex. OpenPatientList rebuilds one row per patient. The per-frame call
 * to clickOnPatient keeps the current patient's row disabled, and desselectPatients clears the
 * current patient and re-enables every row.
 */
using QLM;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class LeftMiniPanel : MonoBehaviour
    {
        public Button[] buttons;
        public GameObject[] panels;
        [SerializeField]
        private int _selectedIndex;
        /// <summary>
        /// This is the index of the button that is pushed down by the patient list's height when
        /// the list is open.
        /// </summary>
        private int contentIndex = 1;

        public bool isSelected;
        private List<GameObject> _patients = new List<GameObject>();
        public bool isContentActive;
        public GameObject content;
        public LeftMiniPanel previous;

        private Vector2 _prevAnchoredPosition;
        private Vector2 _firstAnchoredPosition;

        public GameObject prefab_patient;

        void Start()
        {
            // The starting positions are captured once, and Update lays out every button relative
            // to them on each frame.
            _prevAnchoredPosition = this.GetComponent<RectTransform>().anchoredPosition;
            _firstAnchoredPosition = buttons[0].GetComponent<RectTransform>().anchoredPosition;

            buttons[_selectedIndex].GetComponent<LeftButton>().isSelectedFeedBack.SetActive(isSelected);
        }

        void Update()
        {
            // Panels and buttons share indices, so buttons needs at least as many entries as
            // panels.
            for (int i = 0; i < panels.Length; i++)
                panels[i].SetActive(isSelected && i == _selectedIndex);

            for (int i = 0; i < panels.Length; i++)
                buttons[i].GetComponent<LeftButton>().isSelectedFeedBack.SetActive(isSelected && i == _selectedIndex);

            if (previous)
            {
                // GetSize returns Vector2.zero, so the subtraction keeps this section at its
                // starting position.
                GetComponent<RectTransform>().anchoredPosition = _prevAnchoredPosition - previous.GetSize();
            }


            if (content)
            {
                // Example: with the list open and a content height of 120, button 1 sits 165 units
                // below button 0 and each later button sits 45 below the one before it. With the
                // list closed, every gap is 45.
                float contentHeight = (isContentActive) ? content.GetComponent<RectTransform>().sizeDelta.y : 0f;

                for (int b = 0; b < buttons.Length; b++)
                {
                    if (b == 0)
                        buttons[b].GetComponent<RectTransform>().anchoredPosition = _firstAnchoredPosition;
                    else if (b == contentIndex)
                        buttons[b].GetComponent<RectTransform>().anchoredPosition = buttons[b - 1].GetComponent<RectTransform>().anchoredPosition - Vector2.up * (45f + Mathf.Abs(contentHeight));
                    else
                        buttons[b].GetComponent<RectTransform>().anchoredPosition = buttons[b - 1].GetComponent<RectTransform>().anchoredPosition - Vector2.up * 45f;
                }
            }

            if (InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null)
            {
                // Because this runs every frame, rows rebuilt by OpenPatientList are disabled for
                // the current patient again without any extra call.
                clickOnPatient(InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient);
            }
        }

        public void changeSelection(int index)
        {
            _selectedIndex = index;
            // Choosing any panel other than the first one collapses an open patient list.
            if (index != 0 && isContentActive)
                TogglePatientList();
        }

        public void selectPanel(bool selection)
        {
            isSelected = selection;
        }

        public Vector2 GetSize()
        {
            return Vector2.zero;
        }

        public void TogglePatientList()
        {
            isContentActive = !isContentActive;
            if (isContentActive)
                OpenPatientList();
        }

        public void ActivePatientList()
        {
            isContentActive = true;
            // The flag is always true at this point, so this call rebuilds the list every time,
            // whereas TogglePatientList rebuilds it only when opening.
            if (isContentActive)
                OpenPatientList();
        }

        
        /// <summary>
        /// Destroys the existing patient rows, then makes one row under content per patient.
        /// </summary>
        public void OpenPatientList()
        {
            foreach(GameObject go in _patients)
            {
                Destroy(go);
            }
            _patients.Clear();
            foreach (Patient p in InterfaceManager.singleton.sceneScript.GPManager.PatientManager.Patients)
            {
                GameObject go = Instantiate(prefab_patient, content.transform);
                go.GetComponent<PatientElement>().patient = p;
                _patients.Add(go);
            }
        }

        public void clickOnPatient(Patient patient)
        {
            foreach(GameObject go in _patients)
            {
                Patient p = go.GetComponent<PatientElement>().patient;
                // Patients are compared by reference, so only the row holding the same object as
                // the current patient is made non-interactable.
                go.GetComponent<PatientElement>().button.interactable = (p != patient ? true : false);
            }
        }

        public List<GameObject> GetPatientsGO()
        {
            return _patients;
        }

        public void desselectPatients()
        {
            // Once the current patient is null, Update stops disabling rows, and this loop
            // re-enables the rows already disabled.
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient = null;
            foreach (GameObject go in _patients)
            {
                go.GetComponent<PatientElement>().button.interactable = true;
            }
        }
    }
}
