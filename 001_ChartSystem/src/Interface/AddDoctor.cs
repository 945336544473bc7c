/*
 * Collects a new doctor's details in a panel and, on confirmation, registers the doctor with
 * GPManager, makes it the current doctor and writes it as JSON under
 * Doctors/FirstName.LastName;Id.json. Update rebuilds the sorted speciality choices from
 * GPManager.specialities every frame, and ResetPanel empties the inputs when the panel starts. A
 * typed speciality that is not yet known is created and added to the shared list, and the doctor
 * keeps only its Id.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Ookii.Dialogs;

namespace Interface
{
    public class AddDoctor : MonoBehaviour
    {
        public InputField inputField_LastName;
        public InputField inputField_FirstName;
        public InputField inputField_location;
        public InputField inputField_city;
        public InputField inputField_cp;
        public InputField inputField_mail;
        public InputField inputField_phone;
        public InputFieldDropdown inputField_specialiy;
        public InputField inputField_ADELI;


        private void Start()
        {
            ResetPanel();
        }

        // Update is called once per frame
        private void Update()
        {
            // Rebuilding every frame keeps the choices in step with specialities created
            // elsewhere, for example by AccountSettings or by AddNewDoctor itself.
            inputField_specialiy.options.Clear();
            foreach (ASpeciality speciality in InterfaceManager.singleton.sceneScript.GPManager.specialities)
            {
                inputField_specialiy.options.Add(speciality.value);
            }
            inputField_specialiy.options.Sort((x, y) => x.CompareTo(y));
        }

        /// <summary>
        ///  Reset all edit box text
        /// </summary>
        public void ResetPanel()
        {
            inputField_LastName.text = string.Empty;
            inputField_FirstName.text = string.Empty;
            inputField_location.text = string.Empty;
            inputField_city.text = string.Empty;
            inputField_cp.text = string.Empty;
            inputField_mail.text = string.Empty;
            inputField_phone.text = string.Empty;
            inputField_specialiy.inputField.text = string.Empty;
            inputField_ADELI.text = string.Empty;
        }

        /// <summary>
        /// Create a new doctor as current doctor and save it.
        /// Reset edit box text.
        /// </summary>
        public void AddNewDoctor()
        {

            // Both names are required; otherwise nothing is created or written and the panel stays
            // open.
            if (inputField_LastName.text == string.Empty || inputField_FirstName.text == string.Empty)
            {
                return;
            }
            Doctor newDoc = new Doctor();
            newDoc.UserInformations.LastName = inputField_LastName.text;
            newDoc.UserInformations.FirstName = inputField_FirstName.text;
            newDoc.UserInformations.City = inputField_city.text;
            newDoc.UserInformations.Address = inputField_location.text;
            try
            {
                // An unparsable or empty postal code is ignored, which leaves ZipCode as the new
                // Doctor set it.
                newDoc.UserInformations.ZipCode = Int32.Parse(inputField_cp.text);
            }
            catch (Exception)
            {
            }
            newDoc.UserInformations.Mail = inputField_mail.text;
            newDoc.UserInformations.PhoneNumber = inputField_phone.text;
            newDoc.Adeli = inputField_ADELI.text;

            // The doctor is registered before the current patient is re-exported below, so that
            // file is written after GPManager.AddDoctor has run.
            InterfaceManager.singleton.sceneScript.GPManager.AddDoctor(newDoc);

            // The current patient's file is rewritten under the FirstName.LastName;Id.json name
            // used for patients; with no current patient this step is skipped.
            if (InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null)
            {
                CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Patients/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.FirstName
                    + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id + ".json"
                    , InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient, true);
            }

            InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor = newDoc;

            // The lookup by name runs before the empty check; an empty field leaves Specialty
            // untouched and creates nothing.
            ASpeciality tmp = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.value == inputField_specialiy.inputField.text);
            if (inputField_specialiy.inputField.text != string.Empty)
            {
                if (tmp == null)
                {
                    // The new entry saves itself through its constructor unless another entry
                    // already has that name.
                    tmp = new ASpeciality(inputField_specialiy.inputField.text);
                    InterfaceManager.singleton.sceneScript.GPManager.specialities.Add(tmp);
                }
                newDoc.Specialty = tmp.Id;
            }

            // The doctor is exported last, so the file holds the speciality Id set above; the
            // panel then hides itself.
            CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Doctors/" + newDoc.UserInformations.FirstName
                + "." + newDoc.UserInformations.LastName + ";" + newDoc.Id + ".json", newDoc, true);
            this.gameObject.SetActive(false);
        }
    }
}
