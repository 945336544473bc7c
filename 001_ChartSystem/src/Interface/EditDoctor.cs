/*
 * Fills in and saves a doctor edit form. Update refreshes the sorted speciality options every
 * frame. ResetPanel blanks the fields and calls LoadCurrentDoctor, which picks the doctor named in
 * the search bar of an open AddPatient or EditPatient panel; LoadDoctor does the same from a given
 * input field. The chosen doctor is kept in _doctor and shared by ValidateEditDoctor, which copies
 * the fields back and rewrites the doctor's JSON file, and by RemoveCurrent, which deletes it.
 * Both of those hide the panel afterwards, so one of the loaders must have run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
	public class EditDoctor : MonoBehaviour {

		public InputField inputField_LastName;
		public InputField inputField_FirstName;
		public InputField inputField_location;
		public InputField inputField_city;
		public InputField inputField_cp;
		public InputField inputField_mail;
		public InputField inputField_phone;
		public InputFieldDropdown inputField_specialiy;
		public InputField inputField_ADELI;
		/// <summary>
		/// The doctor the form edits. It is set by LoadDoctor or LoadCurrentDoctor and cleared by
		/// RemoveCurrent, and its names and Id build the doctor's file path.
		/// </summary>
		Doctor _doctor;

		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update ()
		{
			inputField_specialiy.options.Clear();
			foreach(ASpeciality item in InterfaceManager.singleton.sceneScript.GPManager.specialities)
			{
				inputField_specialiy.options.Add(item.value);
			}
			inputField_specialiy.options.Sort((x,y)=>x.CompareTo(y));

		}

		public void OnEnable()
		{
		}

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
			LoadCurrentDoctor();
		}

		public void LoadDoctor(InputField input)
		{	
			// The match is a case-insensitive prefix of "LastName FirstName", and the first doctor
			// in list order wins: input "dup" finds "Dupont Marie" before a later "Dupré Jean",
			// and an empty input matches the first doctor. With no match, _doctor becomes null and
			// the fields keep their current text.
			_doctor = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.LastName +" "+ x.UserInformations.FirstName).StartsWith(input.text, true, null));
			if(_doctor != null)
			{
				Debug.Log("Find Doctor");
				inputField_LastName.text = _doctor.UserInformations.LastName;
				inputField_FirstName.text = _doctor.UserInformations.FirstName;
				inputField_location.text = _doctor.UserInformations.Address;
				inputField_city.text = _doctor.UserInformations.City;
				// -1 marks a zip code with no value, so it is shown as an empty field rather than
				// as "-1".
				if(_doctor.UserInformations.ZipCode != -1)
				{
					inputField_cp.text = _doctor.UserInformations.ZipCode.ToString();
				}
				else
				{
					inputField_cp.text = string.Empty;
				}
				inputField_mail.text = _doctor.UserInformations.Mail;
				inputField_phone.text = _doctor.UserInformations.PhoneNumber;
				// The doctor stores a speciality Id, so the dropdown text is looked up from it. An
				// Id with no matching speciality blanks the field.
				ASpeciality specialityFound = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.Id == _doctor.Specialty);
				if(specialityFound != null)inputField_specialiy.inputField.text = specialityFound.value;
				else inputField_specialiy.inputField.text = string.Empty;
				inputField_ADELI.text = _doctor.Adeli;

			}
		}

		public void LoadCurrentDoctor()
		{
			Debug.Log("Load Current Doctor");
			_doctor = null;

			AddPatient go_add = FindObjectOfType<AddPatient>();
			EditPatient go_edit = FindObjectOfType<EditPatient>();
			// If both panels exist, the EditPatient search bar is checked last, and its result
			// replaces the AddPatient one.
			if(go_add)
				_doctor = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.LastName +" "+ x.UserInformations.FirstName).StartsWith(go_add.doctorSearchBar.inputField.text, true, null));
			if(go_edit)
				_doctor = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.LastName +" "+ x.UserInformations.FirstName).StartsWith(go_edit.doctorSearchBar.inputField.text, true, null));
			if(_doctor != null)
			{
				inputField_LastName.text = _doctor.UserInformations.LastName;
				inputField_FirstName.text = _doctor.UserInformations.FirstName;
				inputField_location.text = _doctor.UserInformations.Address;
				inputField_city.text = _doctor.UserInformations.City;
				// A -1 zip code leaves the field as it is; when called from ResetPanel, that field
				// has already been emptied.
				if(_doctor.UserInformations.ZipCode != -1)
				{
					inputField_cp.text = _doctor.UserInformations.ZipCode.ToString();
				}
				inputField_mail.text = _doctor.UserInformations.Mail;
				inputField_phone.text = _doctor.UserInformations.PhoneNumber;
				ASpeciality specialityFound = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.Id == _doctor.Specialty);
				if(specialityFound != null)inputField_specialiy.inputField.text = specialityFound.value;
				else inputField_specialiy.inputField.text = string.Empty;
				inputField_ADELI.text = _doctor.Adeli;
			}
		}

		public void ValidateEditDoctor()
		{
			if(inputField_LastName.text == string.Empty || inputField_FirstName.text == string.Empty)
			{
				return;
			}
			// Pattern is data folder + /Doctors/FirstName.LastName;Id.json, taken here while
			// _doctor still holds its stored names.
			string fileName = InterfaceManager.singleton.GPDataFolderPath + "/Doctors/"+ _doctor.UserInformations.FirstName + "." + _doctor.UserInformations.LastName + ";" + _doctor.Id + ".json";
			_doctor.UserInformations.LastName = inputField_LastName.text;
			_doctor.UserInformations.FirstName = inputField_FirstName.text;
			_doctor.UserInformations.Address = inputField_location.text;
			_doctor.UserInformations.City = inputField_city.text; 
			try
			{
				// An empty or non-numeric zip code throws and is ignored, so the doctor keeps its
				// previous value; "75001" becomes 75001.
				_doctor.UserInformations.ZipCode = int.Parse(inputField_cp.text);
			}
			catch(System.Exception)
			{
			}
			_doctor.UserInformations.Mail = inputField_mail.text;
			_doctor.UserInformations.PhoneNumber = inputField_phone.text;
			_doctor.Adeli = inputField_ADELI.text;
			InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor = _doctor;
			ASpeciality specialityFound = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.value == inputField_specialiy.inputField.text);
			// An empty speciality field leaves Specialty unchanged. An unknown name is added to
			// the shared list as a new speciality, and its Id is stored.
			if(inputField_specialiy.inputField.text != string.Empty)
			{
				if(specialityFound == null)
				{
					specialityFound = new ASpeciality(inputField_specialiy.inputField.text);
					InterfaceManager.singleton.sceneScript.GPManager.specialities.Add(specialityFound);
				}
				_doctor.Specialty = specialityFound.Id;
			}
			// The file name is built from the edited names, so the file under the old name goes first.
			System.IO.File.Delete(fileName);
			CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Doctors/"+ _doctor.UserInformations.FirstName + "." + _doctor.UserInformations.LastName + ";" + _doctor.Id + ".json", _doctor, true);
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Deletes the doctor from memory and disk, and detaches the open patient when this doctor
		/// was hers.
		/// </summary>
		public void RemoveCurrent()
		{
			if(_doctor != null)
			{
				// Only the in-memory current patient is detached, and it is saved below whenever a
				// patient is open, whether or not it was attached to this doctor.
				if(InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null && InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.DoctorIDAttached == _doctor.Id)InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.DoctorIDAttached = null;
				// Matching by Id removes every list entry that carries this doctor's Id.
				InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.RemoveAll(x => x.Id == _doctor.Id);
				System.IO.File.Delete(InterfaceManager.singleton.GPDataFolderPath + "/Doctors/"+ _doctor.UserInformations.FirstName + "." + _doctor.UserInformations.LastName + ";" + _doctor.Id + ".json");
				if(InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null)	CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Patients/"+ InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient, true);
				_doctor = null;
				InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor = null;
				gameObject.SetActive(false);
			}
		}
		
	}
}
