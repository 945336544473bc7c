/*
 * Drives the new-patient form. Update rebuilds the doctor and pathology autocomplete lists each
 * frame and copies in a doctor selected elsewhere through GPManager.CurrentDoctor. ResetPanel
 * clears every field and rebuilds the list of practitioners to share with. AddNewPatient turns the
 * fields into a Patient and links it to the current practitioner, to the practitioners it is
 * shared with, to any matched doctor and to any pathology. It then writes the practitioner, doctor
 * and patient as JSON files under GPDataFolderPath and hides the panel, so it needs a logged-in
 * practitioner.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Globalization;

namespace Interface
{
    public class AddPatient : MonoBehaviour
    {
        public InputField inputField_LastName;
        public InputField inputField_FirstName;
        public DateInputField inputField_BirthDate;

        public Dropdown dropdown_gender;

        public InputField inputField_secu;

        public InputField inputField_location;
        public InputField inputField_city;
        public InputField inputField_cp;
        public InputField inputField_mail;
        public InputField inputField_phone;
        /// <summary>
        /// Free text with suggestions; on save, text that matches no existing pathology creates a
        /// new one.
        /// </summary>
        public InputFieldDropdown pathologieSearch;

        /// <summary>
        /// Lists other practitioners as "LastName FirstName"; on save, the selected indices are
        /// mapped back to practitioners by that same text.
        /// </summary>
        public MultipleDropdown dropdown_mc_sharedWith;

        public InputFieldDropdown doctorSearchBar;
        /// <summary>
        /// Shown only while the doctor search text is a non-empty prefix of some doctor's "LastName
        /// FirstName".
        /// </summary>
        public GameObject buttonEdit;
        void Start()
        {
            ResetPanel();
        }

        // Update is called once per frame
        void Update()
        {
            //autocomplet
            doctorSearchBar.options.Clear();
            // Both suggestion lists are rebuilt from scratch every frame, so doctors or
            // pathologies added elsewhere appear without an explicit refresh.
            foreach (var el in InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors)
            {
                doctorSearchBar.options.Add(el.UserInformations.LastName + " " + el.UserInformations.FirstName);
            }
            doctorSearchBar.options.Sort((x, y) => x.CompareTo(y));

            pathologieSearch.options.Clear();
            foreach (var el in InterfaceManager.singleton.sceneScript.GPManager.pathologies)
            {
                pathologieSearch.options.Add(el.value);
            }
            pathologieSearch.options.Sort((x, y) => x.CompareTo(y));



            // Case-insensitive prefix match on "LastName FirstName"; for example, typing "dup"
            // finds "Dupont Jean". Empty text matches the first doctor, so the next line also
            // checks for emptiness.
            Doctor d = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.LastName + " " + x.UserInformations.FirstName).StartsWith(doctorSearchBar.inputField.text, true, System.Globalization.CultureInfo.CurrentCulture));
            buttonEdit.SetActive(d != null && doctorSearchBar.inputField.text != string.Empty);

            // CurrentDoctor is a one-shot hand-off: the name is copied into the search box and the
            // field is cleared, so the next frame leaves the user's typing alone.
            if (InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor != null)
            {
                doctorSearchBar.inputField.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor.UserInformations.LastName + " " + InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor.UserInformations.FirstName;
                InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor = null;
            }
        }


        public void ResetPanel()
        {
            inputField_LastName.text = string.Empty;
            inputField_FirstName.text = string.Empty;
            // An empty string splits into a single empty part, so all three date fields end up
            // blank.
            inputField_BirthDate.SetText(string.Empty);
            dropdown_gender.value = 0;
            inputField_secu.text = string.Empty;
            inputField_location.text = string.Empty;
            inputField_city.text = string.Empty;
            inputField_cp.text = string.Empty;
            inputField_mail.text = string.Empty;
            inputField_phone.text = string.Empty;
            pathologieSearch.inputField.text = string.Empty;

            doctorSearchBar.inputField.text = string.Empty;
            // Cleared so that a doctor chosen before the reset is not pushed into the search box
            // by the next Update.
            InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor = null;
            // The coroutine fills the sharing list again at the end of this frame; the loop below
            // fills it immediately.
            StartCoroutine(WaitAframe());

            dropdown_mc_sharedWith.ClearOptions();
            foreach (Practionner el in InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners)
            {
                // The logged-in practitioner is left out of the sharing list; when nobody is
                // logged in, every practitioner is listed.
                if (InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner == null || el.Id != InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id)
                {
                    dropdown_mc_sharedWith.AddOption(el.UserInformations.LastName + " " + el.UserInformations.FirstName);
                }
            }


        }

        public void AddNewPatient()
        {
            // Both names are required; otherwise nothing is saved and the panel stays open.
            if (inputField_LastName.text == string.Empty || inputField_FirstName.text == string.Empty)
            {
                return;
            }

            Patient p = new Patient();

            p.UserInformations.LastName = inputField_LastName.text;
            p.UserInformations.FirstName = inputField_FirstName.text;
            try
            {
                // The padded date from GetText must match GetDateFormat exactly in the invariant
                // culture; for example, fields 3, 7, 1990 give "03/07/1990". If parsing fails,
                // BirthDate keeps its initial value.
                p.BirthDate = DateTime.ParseExact(inputField_BirthDate.GetText(), InterfaceManager.GetDateFormat(), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {

            }
            LogManager.Log("Patient created : " + p.UserInformations.FirstName + " " + p.UserInformations.LastName);
            // The dropdown index is cast directly to Gender, so the dropdown options must follow
            // the enum's order.
            p.Gender = (Gender)dropdown_gender.value;
            p.SocSecurityNumber = inputField_secu.text;

            p.UserInformations.City = inputField_city.text;
            p.UserInformations.Address = inputField_location.text;
            try
            {
                // An empty or non-numeric postal code leaves ZipCode at its initial value.
                p.UserInformations.ZipCode = int.Parse(inputField_cp.text);
            }
            catch (Exception)
            {

            }

            p.UserInformations.Mail = inputField_mail.text;
            p.UserInformations.PhoneNumber = inputField_phone.text;

            // Accepts a case-insensitive prefix in either name order; the first doctor in list
            // order wins, so a short prefix can attach a different doctor with the same start.
            Doctor doctor = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.FirstName + " " + x.UserInformations.LastName).StartsWith(doctorSearchBar.inputField.text, true, System.Globalization.CultureInfo.CurrentCulture) || (x.UserInformations.LastName + " " + x.UserInformations.FirstName).StartsWith(doctorSearchBar.inputField.text, true, System.Globalization.CultureInfo.CurrentCulture));
            // Empty text would match any doctor, so it means no doctor is attached.
            if (doctorSearchBar.inputField.text == string.Empty) doctor = null;
            if (doctor != null) p.DoctorIDAttached = doctor.Id;
            p.PractionnerIDAttached = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id;

            var toSaveTo = dropdown_mc_sharedWith.GetValues();
            foreach (var iv in toSaveTo)
            {
                Practionner practionner = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.UserInformations.LastName + " " + x.UserInformations.FirstName == dropdown_mc_sharedWith.options[iv]);
                // SharedPatients is keyed by the receiving practitioner's id; the list is created
                // on the first share and appended to afterwards.
                if (!InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients.ContainsKey(practionner.Id))
                {
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients[practionner.Id] = new System.Collections.Generic.List<string>() { p.Id };
                }
                else
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients[practionner.Id].Add(p.Id);
            }
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.AllPatients.Add(p.Id);
            InterfaceManager.singleton.sceneScript.GPManager.AddPatient(p);
            // A null patient id is stored as an empty string in the doctor's list.
            if (doctor != null) doctor.PatientsIDAssigned.Add(p.Id ?? string.Empty);

            // The practitioner file, named "FirstName.LastName;Id.json", is written after
            // AllPatients and SharedPatients are updated, so both changes are saved.
            CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);

            InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient = p;

            // The pathology is found by exact, case-sensitive text; only non-empty text creates or
            // assigns one, and empty text leaves Pathology unset.
            APathologie pathologieFound = InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x.value == pathologieSearch.inputField.text);
            if (pathologieSearch.inputField.text != string.Empty)
            {
                if (pathologieFound == null)
                {
                    pathologieFound = new APathologie(pathologieSearch.inputField.text);
                    InterfaceManager.singleton.sceneScript.GPManager.pathologies.Add(pathologieFound);
                }
                // This is set before the patient file is exported below, so the saved JSON carries
                // the pathology id.
                p.Pathology = pathologieFound.Id;
            }

            if (doctor != null)
            {
                CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Doctors/" + doctor.UserInformations.FirstName + "." + doctor.UserInformations.LastName + ";" + doctor.Id + ".json", doctor, true);
            }

            CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Patients/" + p.UserInformations.FirstName + "." + p.UserInformations.LastName + ";" + p.Id + ".json", p, true);

            gameObject.SetActive(false);
        }
        /// <summary>
        /// Waits until the end of the frame, then rebuilds the sharing list in the same way as
        /// ResetPanel.
        /// </summary>
        System.Collections.IEnumerator WaitAframe()
        {
            yield return new WaitForEndOfFrame();
            dropdown_mc_sharedWith.ClearOptions();
            foreach (Practionner el in InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners)
            {
                if (InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner == null || el.Id != InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id)
                {
                    dropdown_mc_sharedWith.AddOption(el.UserInformations.LastName + " " + el.UserInformations.FirstName);
                }
            }
            yield return null;
        }

    }
}
