/*
 * Edits the scene's current patient. Start and OnEnable call ResetPanel, which blanks the fields,
 * clears CurrentDoctor and refills the form from CurrentPatient through LoadCurrentPatient. Update
 * keeps the doctor and pathology options sorted and shows the edit-doctor button only while the
 * search bar names a doctor. ValidateEditPatient writes the form back, moves the patient between
 * doctors, rebuilds the current Practionner's sharing lists from the multi-select, and saves the
 * affected doctor, Practionner and patient files. RemoveCurrent takes the patient out of those
 * lists and off disk and clears the current selections. CurrentPatient must be set before the
 * panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Interface
{
	public class EditPatient : MonoBehaviour {
		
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
		public InputFieldDropdown pathologieSearch;
		public MultipleDropdown dropdown_mc_sharedWith;
		public InputFieldDropdown doctorSearchBar;
		public GameObject buttonEdit;

		// Use this for initialization
		void Start ()
		{
			ResetPanel();
		}
		
		// Update is called once per frame
		void Update () {
			doctorSearchBar.options.Clear();
			foreach(Doctor item in InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors)
			{
				doctorSearchBar.options.Add(item.UserInformations.LastName + " " + item.UserInformations.FirstName);
			}
			doctorSearchBar.options.Sort((x,y)=>x.CompareTo(y));

			pathologieSearch.options.Clear();
			foreach(APathologie item in InterfaceManager.singleton.sceneScript.GPManager.pathologies)
			{
				pathologieSearch.options.Add(item.value);
			}
			pathologieSearch.options.Sort((x,y)=>x.CompareTo(y));
			
			// This uses the same case-insensitive prefix rule on "LastName FirstName" as
			// EditDoctor.LoadCurrentDoctor, so that method picks the same doctor from this search
			// bar.
			Doctor doctor = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.LastName +" "+ x.UserInformations.FirstName).StartsWith(doctorSearchBar.inputField.text, true, null));
			// An empty text is a prefix of every name and would match the first doctor, so it
			// counts as no doctor.
			if(doctorSearchBar.inputField.text == string.Empty)
				doctor = null;
			buttonEdit.SetActive(doctor != null && doctorSearchBar.inputField.text != string.Empty);
			
		}

		public void ResetPanel()
		{
			inputField_LastName.text = string.Empty;
			inputField_FirstName.text = string.Empty;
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
			InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor = null;
			LoadCurrentPatient();
		}

		public void OnEnable()
		{
			ResetPanel();
		}

		public void LoadCurrentPatient()
		{
			// CurrentPatient must be set. Zip code, pathology, doctor and birth date keep
			// ResetPanel's empty text when the patient has no value for them.
			Patient current = InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient;
			inputField_LastName.text = current.UserInformations.LastName;
			inputField_FirstName.text = current.UserInformations.FirstName;
			// The dropdown index is the Gender enum's integer value, the same cast used when
			// saving.
			dropdown_gender.value = (int)current.Gender;
			inputField_secu.text = current.SocSecurityNumber;
			inputField_location.text = current.UserInformations.Address;
			inputField_city.text = current.UserInformations.City;
			if(current.UserInformations.ZipCode != -1)
			{
				inputField_cp.text = current.UserInformations.ZipCode.ToString();
			}
			inputField_mail.text = current.UserInformations.Mail;
			inputField_phone.text = current.UserInformations.PhoneNumber;
			foreach(APathologie item in InterfaceManager.singleton.sceneScript.GPManager.pathologies)
			{
				if(item == null)Debug.Log("NULL");else Debug.Log(item.value);
			}
			// Pathology holds a pathology Id, and the field shows that pathology's value; an Id
			// with no match blanks the field.
			if(current.Pathology != string.Empty)
			{
				APathologie pathologieFound = InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x.Id == current.Pathology);
				if(pathologieFound != null) pathologieSearch.inputField.text = pathologieFound.value;
				else pathologieSearch.inputField.text = string.Empty;
			}
			// When the attached Id finds no doctor, the search bar keeps its empty text.
			Doctor doc = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => x.Id == current.DoctorIDAttached);
			if(doc!=null)
			{
				doctorSearchBar.inputField.text = doc.UserInformations.LastName + " " + doc.UserInformations.FirstName;
			}
			// BirthDate is nullable, and a null date leaves the date field empty.
			if(current.BirthDate != null)inputField_BirthDate.SetText(InterfaceManager.DateToBirthDate((System.DateTime)current.BirthDate));
			dropdown_mc_sharedWith.ClearOptions();
			// The options list every Practionner except the current one, as "LastName FirstName".
			// With no current Practionner, all are listed.
			foreach(Practionner item in InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners)
			{
				if(InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner == null || item.Id != InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id)
					dropdown_mc_sharedWith.AddOption(item.UserInformations.LastName + " " + item.UserInformations.FirstName);
			}
			List<int> selection = new List<int>();
			if(InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner != null)
			{
				// Each colleague the patient is shared with is ticked at its dropdown option.
				foreach(var pair in InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients)
				{
					Practionner colleague = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == pair.Key);
					// SharedPatients maps a colleague's Id to the patient Ids shared with that
					// colleague. A key with no matching Practionner is skipped.
					if(colleague != null && pair.Value.Contains(InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id))
						selection.Add(dropdown_mc_sharedWith.options.IndexOf(colleague.UserInformations.LastName + " " + colleague.UserInformations.FirstName));
				}
			}
			dropdown_mc_sharedWith.SetValues(selection);
		}
		
		/// <summary>
		/// The old file name is captured before the names change, so that file can be renamed to the
		/// new name and the record saved in it.
		/// </summary>
		public void ValidateEditPatient()
		{
			string fileName = InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.FirstName + "." +InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id;
			// Both names are required. If either is empty, nothing is changed or saved and the
			// panel stays open.
			if(inputField_LastName.text == string.Empty || inputField_FirstName.text == string.Empty)
			{
				return;
			}
			Patient patient = InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient;
			patient.UserInformations.LastName = inputField_LastName.text;
			patient.UserInformations.FirstName = inputField_FirstName.text;
			try
			{
				// The text must match InterfaceManager.GetDateFormat() exactly under the invariant
				// culture. An empty or malformed date throws, and the old BirthDate is kept.
				patient.BirthDate = System.DateTime.ParseExact(inputField_BirthDate.GetText(), InterfaceManager.GetDateFormat(), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch(System.Exception)
			{
				Debug.Log("Fail Parse date");
			}
			patient.Gender = (Gender)dropdown_gender.value;
			patient.SocSecurityNumber = inputField_secu.text;
			patient.UserInformations.City = inputField_city.text; 
			try
			{
				// An unparsable zip code keeps the old value. An entered -1 is also ignored,
				// because -1 is the empty marker.
				int tmp = int.Parse(inputField_cp.text);
				if(tmp != -1)patient.UserInformations.ZipCode = tmp;
			}
			catch(System.Exception)
			{
			}
			patient.UserInformations.Mail = inputField_mail.text;
			patient.UserInformations.PhoneNumber = inputField_phone.text;
			patient.UserInformations.Address = inputField_location.text;
			// This match accepts a case-insensitive prefix of either "FirstName LastName" or
			// "LastName FirstName", and the first doctor in list order that fits either order
			// wins.
			Doctor doctor = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => (x.UserInformations.FirstName +" "+ x.UserInformations.LastName).StartsWith(doctorSearchBar.inputField.text, true, null) || (x.UserInformations.LastName +" "+ x.UserInformations.FirstName).StartsWith(doctorSearchBar.inputField.text, true, null));
			if(doctorSearchBar.inputField.text == string.Empty)
				doctor = null;
			// Looked up before DoctorIDAttached is overwritten, because after that the old doctor
			// can no longer be found from the patient.
			Doctor previousDoctor = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => x.Id == patient.DoctorIDAttached);
			if(doctor != null)
			{
				patient.DoctorIDAttached = doctor.Id;
			}
			else
			{
				patient.DoctorIDAttached = null;
			}
			// Saving attaches the patient to the current Practionner, which must be set at this
			// point.
			patient.PractionnerIDAttached = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id;
			List<int> toadds = dropdown_mc_sharedWith.GetValues();
			// The patient is first taken off every colleague's list and then added back for each
			// ticked option, so unticking removes a share. For example, ticking A and B where A
			// and C were ticked leaves the patient shared with A and B.
			foreach(Practionner item in InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners)
			{
				if(InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients.ContainsKey(item.Id))
				{
					InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients[item.Id].Remove(patient.Id);
				}
			}
			foreach(int toadd in toadds)
			{
                // An option index maps back to a Practionner through its display text, so the
                // first Practionner with that "LastName FirstName" is chosen.
                Practionner practionner = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.UserInformations.LastName + " " + x.UserInformations.FirstName == dropdown_mc_sharedWith.options[toadd]);
				// A colleague with no entry yet gets a new list holding just this patient.
				if(!InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients.ContainsKey(practionner.Id))
				{
					InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients[practionner.Id] = new System.Collections.Generic.List<string>(){patient.Id};
				}
				else
				{
					InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients[practionner.Id].Add(patient.Id);
				}
			}
			if(doctor != null && !doctor.PatientsIDAssigned.Contains(patient.Id))
			{
				// The id is added once. A previous doctor drops it below.
				doctor.PatientsIDAssigned.Add(patient.Id ?? string.Empty);
			}
			// Reference comparison: when the same doctor stays attached, nothing is removed here,
			// and only the save further down writes that doctor.
			if(previousDoctor != null && previousDoctor != doctor)
			{
				previousDoctor.PatientsIDAssigned.RemoveAll(x => x == patient.Id);
				CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Doctors/"+ previousDoctor.UserInformations.FirstName + "." + previousDoctor.UserInformations.LastName + ";" + previousDoctor.Id + ".json", previousDoctor, true);
			}
			// The current Practionner is saved after its sharing lists have changed.
			CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/"+ InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);
			InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient = patient;
			if(doctor != null)CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Doctors/"+ doctor.UserInformations.FirstName + "." + doctor.UserInformations.LastName + ";" + doctor.Id + ".json", doctor, true);
			// The old file is renamed to the new name before the record is written to it below, so a
			// failure in between leaves the patient file on disk.
			if(fileName != patient.UserInformations.FirstName + "." + patient.UserInformations.LastName + ";" + patient.Id && System.IO.File.Exists(InterfaceManager.singleton.GPDataFolderPath + "/Patients/"+ fileName + ".json"))
				System.IO.File.Move(InterfaceManager.singleton.GPDataFolderPath + "/Patients/"+ fileName + ".json", InterfaceManager.singleton.GPDataFolderPath + "/Patients/"+ patient.UserInformations.FirstName + "." + patient.UserInformations.LastName + ";" + patient.Id + ".json");
			Debug.Log("Date = " + patient.BirthDate);
			Debug.Log("Adress = " + patient.UserInformations.Address);
			// An unknown pathology name is created and added to the shared list. An empty field
			// leaves patient.Pathology unchanged.
			APathologie pathologieFound = InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x.value == pathologieSearch.inputField.text);
			if(pathologieSearch.inputField.text != string.Empty)
			{
				if(pathologieFound == null)
				{
					pathologieFound = new APathologie(pathologieSearch.inputField.text);
					InterfaceManager.singleton.sceneScript.GPManager.pathologies.Add(pathologieFound);
				}
				patient.Pathology = pathologieFound.Id;
			}
			// The path uses the new names; when the name changed and the old file existed, the
			// Move has already put the file there.
			CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Patients/"+ patient.UserInformations.FirstName + "." + patient.UserInformations.LastName + ";" + patient.Id + ".json", patient, true);
			gameObject.SetActive(false);

			LogManager.Log("Patient edited : " + patient.UserInformations.FirstName + " " + patient.UserInformations.LastName);
		}

		public void RemoveCurrent()
		{
			// Nothing happens when no patient is open; otherwise CurrentPractionner must also be
			// set.
			if(InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient != null)
			{
				LogManager.Log("Patient removed : " + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.FirstName + " " +InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.LastName);

				InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.AllPatients.RemoveAll(x => x == InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id);
				foreach (string item in InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients.Keys.ToList())
				{
					// Each shared list loses every occurrence of the patient Id, and the keys stay
					// even when their list becomes empty.
					InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SharedPatients[item].RemoveAll(x => x == InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id);
				}
				// The lists and the file are cleared before CurrentPatient is set to null, because
				// each of these steps reads its Id or names.
				InterfaceManager.singleton.sceneScript.GPManager.PatientManager.Patients.RemoveAll(x => x.Id == InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id);
				System.IO.File.Delete(InterfaceManager.singleton.GPDataFolderPath + "/Patients/"+ InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id + ".json");
				// Only the doctor attached to the patient loses the Id and is saved again.
				Doctor doc = InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors.Find(x => x.Id == InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.DoctorIDAttached);
				if(doc != null)
				{
					doc.PatientsIDAssigned.RemoveAll(x => x == InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient.Id);
					CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Doctors/"+ doc.UserInformations.FirstName + "." + doc.UserInformations.LastName + ";" + doc.Id + ".json", doc, true);
					foreach (Doctor item in InterfaceManager.singleton.sceneScript.GPManager.DoctorManager.Doctors)
					{
						Debug.Log("doctor patients assigned: " + JsonConvert.SerializeObject(item.PatientsIDAssigned));
					}
				}
				CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/"+ InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);
				// The session, the session object and the doctor selections are cleared along with
				// the patient.
				InterfaceManager.singleton.sceneScript.GPManager.CurrentPatient = null;
				InterfaceManager.singleton.sceneScript.GPManager.CurrentSession =  null;
				InterfaceManager.singleton.sceneScript.GPManager.CurrentSessionGO = null;
				InterfaceManager.singleton.sceneScript.GPManager.CurrentDoctor = null;

				gameObject.SetActive(false);
			}
		}
		
	}
}
