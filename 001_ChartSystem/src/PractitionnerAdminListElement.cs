/*
 * One row of the admin practitioner list, bound to a practitioner through practitionnerID. Every
 * method looks the practitioner up again by ID in PractionnerManager.Practionners and does nothing
 * if none matches. Each change rewrites the whole record to "Practionners/First.Last;Id.json"
 * under GPDataFolderPath. Start sets the name label and which buttons are visible. Unlock also
 * asks AdminPanel to rebuild the list; Promote and Demote do not refresh the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class PractitionnerAdminListElement : MonoBehaviour
{
    /// <summary>
    /// Must be set before Start runs, because Start reads it only once.
    /// </summary>
    public string practitionnerID;
    public Text labelName;
    public Button[] RuleSwitchButton;
    public Button UnlockButton;

    void Start()
    {
        // Get Data of practitionner using practitionnerID
        Practionner theGuy = Interface.InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == practitionnerID);

        // if practitionner Valid
        if (theGuy != null)
        {
            // Fill Infos
            labelName.text = theGuy.UserInformations.FirstName + " " + theGuy.UserInformations.LastName;

            // Enable - Disable Buttons
            RuleSwitchButton[0].gameObject.SetActive(theGuy.rule == Practionner.Rule.Standard);
            // Index 0 is visible only for Standard and index 1 only for Admin, so the array needs
            // at least two entries.
            RuleSwitchButton[1].gameObject.SetActive(theGuy.rule == Practionner.Rule.Admin);
            // Shown only after more than three attempts, for example at 4.
            UnlockButton.gameObject.SetActive(theGuy.passwordAttemps > 3);
        }
    }

    public void Unlock()
    {
        // Get Data of practitionner using practitionnerID
        Practionner theGuy = Interface.InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == practitionnerID);

        // if practitionner Valid
        if (theGuy != null)
        {
            // Clears both the attempt count and the lock date, so the account is no longer shown
            // as locked.
            theGuy.passwordAttemps = 0;
            theGuy.lockedAtDate = string.Empty;

            // Export
            CommunicationManager.ExportClass(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + theGuy.UserInformations.FirstName + "." + theGuy.UserInformations.LastName + ";" + theGuy.Id + ".json", theGuy, true);


            // Uses the first AdminPanel found. With none present the record is still saved, but no
            // list is rebuilt.
            AdminPanel calling = FindObjectOfType<AdminPanel>();
            if (calling == null)
            {
                return;
            }

            calling.LoadPractitionnerList();
        }
    }

    public void Promote()
    {
        // Get Data of practitionner using practitionnerID
        Practionner theGuy = Interface.InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == practitionnerID);

        // if practitionner Valid
        if (theGuy != null)
        {
            // Button visibility is set only in Start, so this row keeps showing its old buttons
            // until the list is rebuilt.
            theGuy.rule = Practionner.Rule.Admin;

            // Export
            CommunicationManager.ExportClass(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + theGuy.UserInformations.FirstName + "." + theGuy.UserInformations.LastName + ";" + theGuy.Id + ".json", theGuy, true);
        }
    }

    public void Demote()
    {
        // Get Data of practitionner using practitionnerID
        Practionner theGuy = Interface.InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == practitionnerID);

        // if practitionner Valid
        if (theGuy != null)
        {
            theGuy.rule = Practionner.Rule.Standard;

            // Export
            CommunicationManager.ExportClass(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + theGuy.UserInformations.FirstName + "." + theGuy.UserInformations.LastName + ";" + theGuy.Id + ".json", theGuy, true);
        }
    }
}
