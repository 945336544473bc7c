/*
 * Each frame refills the doctor search suggestions with every doctor's "LastName FirstName",
 * sorted. It enables the edit button only while the typed text is a non-empty, case-insensitive
 * prefix of some doctor's name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SFB;

namespace Interface
{
    public class DoctorEdition : MonoBehaviour
    {
        public InputFieldDropdown doctorSearch;
        public Button buttonEdit;
        // Start is called before the first frame update
        void Start()
        {

        }
        // Update is called once per frame
        void Update()
        {
            doctorSearch.options.Clear();
            foreach (var el in InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors)
            {
                doctorSearch.options.Add(el.UserInformations.LastName + " " + el.UserInformations.FirstName);
            }
            doctorSearch.options.Sort((x, y) => x.CompareTo(y));


            // Empty text would match the first doctor, hence the extra emptiness check; for
            // example, "mar" matches "Martin Paul".
            Doctor d = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.LastName + " " + x.UserInformations.FirstName).StartsWith(doctorSearch.inputField.text, true, System.Globalization.CultureInfo.CurrentCulture));
            buttonEdit.interactable = d != null && doctorSearch.inputField.text != string.Empty;
        }
    }
}
