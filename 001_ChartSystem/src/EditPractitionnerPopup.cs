/*
 * Drives a popup that creates or edits a Practionner. NewAccount or Edit sets the mode, the
 * callback and the record, where a null record means a new account. Update keeps the validate
 * button in step with CanValidate each frame, and OnValidatePressed saves the record as a JSON
 * file named first.last;Id under the Practionners folder.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class EditPractitionnerPopup : MonoBehaviour
{
    public InputField inputFieldFirstName;
    public InputField inputFieldLastName;
    public Button EditPassword;
    public InputField inputFieldPassword;
    public InputField inputFieldConfirmation;
    public Button validateButton;

    /// <summary>
    /// Null while creating a new account; OnValidatePressed uses this to choose between creating a
    /// record and renaming an existing one.
    /// </summary>
    private Practionner practionner;
    private System.Action action;

    public void NewAccount(System.Action callback)
    {
        // The password and confirmation fields are shown and the EditPassword button is hidden;
        // Edit does the reverse.
        EditPassword.gameObject.SetActive(false);
        inputFieldPassword.gameObject.SetActive(true);
        inputFieldConfirmation.gameObject.SetActive(true);
        inputFieldFirstName.text = string.Empty;
        inputFieldLastName.text = string.Empty;
        inputFieldPassword.text = string.Empty;
        inputFieldConfirmation.text= string.Empty;
        practionner = null;
        action = callback;
        gameObject.SetActive(true);
    }

    public void Edit(Practionner practionner, System.Action callback)
    {
        EditPassword.gameObject.SetActive(true);
        inputFieldPassword.gameObject.SetActive(false);
        inputFieldConfirmation.gameObject.SetActive(false);
        inputFieldFirstName.text = practionner.UserInformations.FirstName;
        inputFieldLastName.text = practionner.UserInformations.LastName;
        inputFieldPassword.text = string.Empty;
        inputFieldConfirmation.text = string.Empty;
        this.practionner = practionner;
        action = callback;
        gameObject.SetActive(true);
    }

    void Update()
    {
        validateButton.interactable = CanValidate();
    }

    private bool CanValidate()
    {
        bool info = inputFieldFirstName.text != string.Empty && inputFieldLastName.text != string.Empty;
        // The final check ignores this result when the password field is hidden. With Standard
        // strength any matching pair passes, even two empty fields; with Strong, the pair must
        // also pass StrongPassword.
        bool matchedPassword = inputFieldPassword.text == inputFieldConfirmation.text
            && ((Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength == GPManagerSettings.Strength.Strong 
                 && StrongPassword(inputFieldPassword.text))
            || Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength == GPManagerSettings.Strength.Standard);
        return info && (inputFieldPassword.gameObject.activeInHierarchy == false || matchedPassword);
    }

    private bool StrongPassword(string password)
    {
        // For example, abc1234! has 4 digits, 1 other character and 3 letters, so it passes, while
        // abc12345 fails because it has no other character.
        if (password.Length < 8) return false;

        int digitCount = 0;
        int ponctuationCount = 0;
        int letterCount = 0;

        for (int i = 0;i < password.Length;++i)
        {
            // Anything that is neither a letter nor a digit, including a space, counts toward the
            // punctuation total.
            if (char.IsDigit(password[i])) digitCount++;
            else if (!char.IsLetterOrDigit(password[i])) ponctuationCount++;
            else letterCount++;
        }

        return digitCount > 0 && ponctuationCount > 0 && letterCount > 0;
    }

    public void OnValidatePressed()
    {
        if (CanValidate())
        {
            if (practionner == null)
            {
                practionner = new Practionner();
                Interface.InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.AddPractionner(practionner);
            }
            else
            {
                // The file name contains the old names, so the old file is deleted before the
                // names are overwritten below; otherwise a rename would leave the old file beside
                // the new one.
                string path = Interface.InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + practionner.UserInformations.FirstName + "." + practionner.UserInformations.LastName + ";" + practionner.Id + ".json";
                try
                {
                    File.Delete(path);
                }
                catch (System.Exception)
                {
                    //Maybe file is not manage get an IOexception
                }
            }

            practionner.UserInformations.FirstName = inputFieldFirstName.text;
            practionner.UserInformations.LastName = inputFieldLastName.text;

            // When the password field is hidden, the stored password is kept; an empty entry is
            // stored as empty rather than encoded.
            if (inputFieldPassword.gameObject.activeInHierarchy == true)
            {
                if (inputFieldPassword.text == string.Empty)
                    practionner.Password = string.Empty;
                else
                    practionner.Password = SceneScript.EncodePasswordToBase64(inputFieldPassword.text);
            }

            CommunicationManager.ExportClass(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + practionner.UserInformations.FirstName + "." + practionner.UserInformations.LastName + ";" + practionner.Id + ".json", practionner, true);
        }

        // The callback runs and the popup closes even when CanValidate fails and nothing is saved.
        action.Invoke();
        gameObject.SetActive(false);
    }

    public void OnCancelPressed()
    {
        // Closes without saving and without running the callback.
        gameObject.SetActive(false);
    }
}
