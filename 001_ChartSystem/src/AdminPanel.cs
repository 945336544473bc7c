/*
 * Admin screen for practitioner accounts and global settings. OnEnable rebuilds the account list
 * from PractionnerManager and copies GlobalSettings into the dropdown and toggles. Each setting
 * handler changes one field and then rewrites the whole settings object to Settings.json in the
 * scene's data folder. Each row's Edit button opens the popup, and the popup's callback rebuilds
 * the list. Each row's Remove button is wired the same way, except on the logged-in practitioner's
 * row, where it is disabled. Removing an account hands its patients to the current practitioner,
 * saves the changed files, deletes the old account file and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Interface;

public class AdminPanel : MonoBehaviour
{
    public Transform content;
    public PractitionnerAdminListElement template;
    public Dropdown passwordStrength;
    public Toggle toggleLockCreation;
    public Toggle toggleAccountLockout;
    public Toggle toggleAutoLogout;
    public EditPractitionnerPopup editPractitionnerPopup;

    private void OnEnable()
    {
        LoadPractitionnerList();
        // The enum is stored as an int index, so the dropdown options must be in the same order as
        // GPManagerSettings.Strength; SetPasswordStrength casts the index back the same way.
        passwordStrength.value = (int)InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength;
        toggleLockCreation.isOn = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.blockUserCreation;
        toggleAccountLockout.isOn = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.accountLockout;
        toggleAutoLogout.isOn = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.automaticLogout;
    }

    public void LoadPractitionnerList()
    {
        // Iterates from the last child down because DestroyImmediate removes the child at once.
        // Going forward would shift the indices and skip every other row.
        for (int i = content.childCount - 1; i >= 0 ; i--)
        {
            DestroyImmediate( content.GetChild(i).gameObject);
        }

        for (int i = 0; i < InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Count; i++)
        {
            PractitionnerAdminListElement adminListElement = Instantiate(template, content);
            adminListElement.practitionnerID = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners[i].Id;
            // A local declared inside the loop gives each lambda its own row's id; capturing i
            // instead would leave every button pointing at the final index.
            string ID = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners[i].Id;
            adminListElement.transform.Find("Buttons/Edit").GetComponent<Button>().onClick.AddListener(() => EditPassword(ID));
            // Disabling Remove on the logged-in practitioner's row means that account cannot be
            // deleted from this list.
            if (InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners[i].Id == InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id)
            {
                adminListElement.transform.Find("Buttons/Remove").GetComponent<Button>().interactable = false;
            }
            else
            {
                adminListElement.transform.Find("Buttons/Remove").GetComponent<Button>().onClick.AddListener(() => RemoveAccount(ID));
            }
            
        }
    }

    public void SetPasswordStrength(int index)
    {
        InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength = (GPManagerSettings.Strength)index;
        CommunicationManager.ExportClass(InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Settings.json", InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings, true);
    }

    public void LockUserCreation (bool locked)
    {
        InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.blockUserCreation = locked;
        CommunicationManager.ExportClass(InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Settings.json", InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings, true);
    }

    public void AutoLogOut (bool logout)
    {
        InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.automaticLogout = logout;
        CommunicationManager.ExportClass(InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Settings.json", InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings, true);
    }

    public void AccountLockout (bool lockout)
    {
        InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.accountLockout = lockout;
        CommunicationManager.ExportClass(InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Settings.json", InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings, true);
    }

    public void NewAccount()
    {
        editPractitionnerPopup.NewAccount(() => LoadPractitionnerList());
    }
    
    public void RemoveAccount(string ID)
    {
        // Find returns null when no id matches; the overload below logs that case and does
        // nothing.
        RemoveAccount(InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == ID));
    }

    public void RemoveAccount(Practionner practionner)
    {
        if(practionner == null)
        {
            Debug.Log("Can't find practionner");
            return;
        }

        // Only ids that match a loaded patient are moved. For each one, the current practitioner
        // takes the id, the patient is re-pointed at that practitioner, and the patient file,
        // named FirstName.LastName;Id.json, is rewritten.
        foreach (string s in practionner.AllPatients)
        {
            Patient patient = InterfaceManager.singleton.sceneScript.GPManager.PatientManager.Patients.Find(x => x.Id == s);
            if (patient != null)
            {
                InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.AllPatients.Add(s);
                patient.PractionnerIDAttached = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id;
                CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Patients/" + patient.UserInformations.FirstName + "." + patient.UserInformations.LastName + ";" + patient.Id + ".json", patient, true);
            }
        }
        // The current practitioner's file is written once, after all the reassignments, so it
        // holds every patient id that was added.
        CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);
        string filePath = InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + practionner.UserInformations.FirstName + "." + practionner.UserInformations.LastName + ";" + practionner.Id + ".json";
        // Any exception from the delete is swallowed. The account is still dropped from memory and
        // from the list either way.
        try
        {
            System.IO.File.Delete(filePath);
        }
        catch (Exception)
        {
        }
        // The account leaves the in-memory list only after the files are handled, and the list is
        // then rebuilt without it.
        InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Remove(practionner);
        LoadPractitionnerList();
    }

    public void EditPassword(string ID)
    {
        editPractitionnerPopup.Edit(InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == ID), () => LoadPractitionnerList());
    }
}
