/*
 * Edits the current practitioner's account in a panel: OnEnable copies the practitioner's fields
 * into the inputs and stores a baseline, Update colours each input against that baseline every
 * frame, and Validate writes the inputs back and saves the practitioner as JSON. Three lists share
 * one index order: _images filled in Start, _previousInformations filled by CopyToPrevious, and
 * the comparisons in UnsavedFeedback. A field added to one must be added to all three at the same
 * position. LeavePanel uses the resulting _modifications flag to show a save prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Interface
{
    public class AccountSettings : MonoBehaviour
    {
        [Header("Scene Elements")]
        public InputField Nom;
        public InputField Prenom;
        public InputField Password;
        public InputField Password_Confirmation;

        public InputField Adresse;
        public InputField CodePostal;
        public InputField Ville;

        public InputField Telephone;
        public InputField Mail;

        public InputField ADELI;
        public InputFieldDropdown specialite;

        public MultipleChoiceDropdown partage;

        public InputField notes;

        public InputField questionSecrete;
        public InputField reponseSecrete;

        public GameObject popup_saveModifications;

        /// <summary>
        /// Baseline texts from the last load or save, one per tracked field, in the same order as
        /// _images; the shared-with choices are kept in their DictionaryToString form.
        /// </summary>
        private List<string> _previousInformations = new List<string>();

        public Color colorBase = Color.white;
        /// <summary>
        /// Marks a field whose text differs from the baseline; UnsavedFeedback also detects pending
        /// changes by exact equality with this colour.
        /// </summary>
        public Color colorUnsaved = new Color(0.95f, 0.4f, 0.4f, 1);

        /// <summary>
        /// Backgrounds of the 14 tracked inputs; Password_Confirmation is not among them, so the
        /// match colour Update gives it is not changed by UnsavedFeedback.
        /// </summary>
        private List<Image> _images = new List<Image>();

        /// <summary>
        /// True when at least one tracked field shows colorUnsaved after the last UnsavedFeedback
        /// run.
        /// </summary>
        private bool _modifications;

        public static AccountSettings singleton = null;

        private void Awake()
        {
            // Only the first instance becomes the singleton; a later one removes just this
            // component and leaves its GameObject in place.
            if (singleton)
            {
                Destroy(this);
            }
            else
            {
                singleton = this;
            }
        }

        private void Start()
        {
            Debug.Log("Start AccountSetting");
            // Unity calls OnEnable before Start, so the baseline already exists when these images
            // are collected; the order here has to match CopyToPrevious.
            _images.Clear();
            _images.Add(Nom.GetComponent<Image>());
            _images.Add(Prenom.GetComponent<Image>());
            _images.Add(Adresse.GetComponent<Image>());
            _images.Add(CodePostal.GetComponent<Image>());
            _images.Add(Ville.GetComponent<Image>());
            _images.Add(Telephone.GetComponent<Image>());
            _images.Add(Mail.GetComponent<Image>());
            _images.Add(ADELI.GetComponent<Image>());
            _images.Add(specialite.inputField.GetComponent<Image>());
            _images.Add(partage.GetComponent<Image>());
            _images.Add(notes.GetComponent<Image>());
            _images.Add(questionSecrete.GetComponent<Image>());
            _images.Add(reponseSecrete.GetComponent<Image>());
            _images.Add(Password.GetComponent<Image>());
        }

        public void LeavePanel(Toggle button)
        {
            Debug.Log("Try To Leave");
            // Refreshes _modifications first, so the decision uses the current inputs rather than
            // the last frame's result.
            UnsavedFeedback();
            Debug.Log("If(_modifications:" + _modifications + " && !button.isOn:" + !button.isOn + ")");
            if (_modifications)
            {
                // The prompt appears only when the toggle passed in has been switched off while
                // changes are pending.
                if (!button.isOn)
                {
                    Debug.Log("Active PopUp");
                    popup_saveModifications.SetActive(true);
                }
            }
        }

        private void Update()
        {
            // Both boxes are compared in encoded form, and the confirmation box turns red whenever
            // the two encodings differ.
            if (SceneScript.EncodePasswordToBase64(Password.text) != SceneScript.EncodePasswordToBase64(Password_Confirmation.text))
            {
                Password_Confirmation.GetComponent<Image>().color = new Color(0.91015625f, 0.19921875f, 0.19921875f, 1);
            }
            else
            {
                Password_Confirmation.GetComponent<Image>().color = Color.white;
            }
            // UnsavedFeedback, run at the end of this method, assigns these two images again, so
            // their final colour each frame is the saved or unsaved one.
            Nom.GetComponent<Image>().color = Nom.text == string.Empty ? new Color(0.91015625f, 0.19921875f, 0.19921875f, 1) : Color.white;
            Prenom.GetComponent<Image>().color = Prenom.text == string.Empty ? new Color(0.91015625f, 0.19921875f, 0.19921875f, 1) : Color.white;

            // The speciality choices are rebuilt every frame from GPManager.specialities and
            // sorted with string.CompareTo, so names added elsewhere appear without reopening the
            // panel.
            specialite.options.Clear();
            foreach (ASpeciality speciality in InterfaceManager.singleton.sceneScript.GPManager.specialities)
            {
                specialite.options.Add(speciality.value);
            }
            specialite.options.Sort((x, y) => x.CompareTo(y));

            UnsavedFeedback();
        }


        private void OnEnable()
        {
            // Loading happens each time the panel is enabled, replacing any unsaved edits with the
            // current practitioner's stored values.
            Nom.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName;
            Prenom.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName;
            // Password boxes always start empty; the stored encoded password is never shown.
            Password.text = string.Empty;
            Password_Confirmation.text = string.Empty;
            Adresse.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.Address;
            CodePostal.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.ZipCode.ToString();
            // A ZipCode of -1, which Validate stores when the text does not parse, is shown as an
            // empty box.
            if (CodePostal.text == "-1")
            {
                CodePostal.text = string.Empty;
            }
            Ville.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.City;
            Telephone.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.PhoneNumber;
            Mail.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.Mail;
            ADELI.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Adeli;
            // The practitioner keeps the speciality's Id, so the name is looked up; an Id with no
            // matching entry shows an empty field.
            ASpeciality tmp = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.Id == InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Specialty);
            if(tmp != null)
            {
                specialite.inputField.text = tmp.value;
            }
            else
            {
                specialite.inputField.text = string.Empty;
            }
            partage.ClearOptions();
            // Every other practitioner becomes an option labelled "LastName FirstName", and it
            // starts selected when that exact label is in InformationsSharedWith, which Validate
            // fills with the same labels.
            foreach (Practionner practionner in InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners)
            {
                if (practionner != InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner)
                {
                    Dropdown.OptionData option = new Dropdown.OptionData(practionner.UserInformations.LastName + " " + practionner.UserInformations.FirstName);
                    partage.AddOption(option, null, false);
                    partage.Options[partage.Options.Count - 1].Selected = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.InformationsSharedWith.Contains(option.text);
                }
            }
            notes.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.AdditionalNotes;
            questionSecrete.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SecretQuestion;
            reponseSecrete.text = InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SecretAnswer;

            // Taking the baseline after all fields are filled makes a freshly opened panel show no
            // unsaved marks.
            CopyToPrevious();
        }

        /// <summary>
        /// Snapshots the current inputs in the order of _images; it must run after the inputs are
        /// filled, and Validate calls it again after saving so the saved values become the new
        /// baseline.
        /// </summary>
        private void CopyToPrevious()
        {
            _previousInformations.Clear();
            _previousInformations.Add(Nom.text);
            _previousInformations.Add(Prenom.text);
            _previousInformations.Add(Adresse.text);
            _previousInformations.Add(CodePostal.text);
            _previousInformations.Add(Ville.text);
            _previousInformations.Add(Telephone.text);
            _previousInformations.Add(Mail.text);
            _previousInformations.Add(ADELI.text);
            _previousInformations.Add(specialite.inputField.text);
            _previousInformations.Add(DictionaryToString(partage.Results));
            _previousInformations.Add(notes.text);
            _previousInformations.Add(questionSecrete.text);
            _previousInformations.Add(reponseSecrete.text);
            _previousInformations.Add(Password.text);
        }

        private void UnsavedFeedback()
        {
            // Before Start has filled _images there is nothing to colour, so the method returns
            // and leaves _modifications as it was.
            if(_images.Count == 0)
            {
                return;
            }
            _modifications = false;
            int i = 0;
            // Index i walks _images and _previousInformations together; for example, i = 3 pairs
            // the CodePostal image with the baseline CodePostal text.
            _images[i].color = _previousInformations[i] != Nom.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != Prenom.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != Adresse.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != CodePostal.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != Ville.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != Telephone.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != Mail.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != ADELI.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != specialite.inputField.text ? colorUnsaved : colorBase;
            ++i;
            // The dropdown is compared as the string DictionaryToString builds from
            // partage.Results.
            _images[i].color = _previousInformations[i] != DictionaryToString(partage.Results) ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != notes.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != questionSecrete.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != reponseSecrete.text ? colorUnsaved : colorBase;
            ++i;
            _images[i].color = _previousInformations[i] != Password.text ? colorUnsaved : colorBase;
            ++i;
            // The flag is read back from the colours, so any one field marked colorUnsaved makes
            // the whole panel count as modified.
            foreach(Image image in _images)
            {
                if(image.color == colorUnsaved)
                {
                    _modifications = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Flattens a dictionary into one comparable string in its enumeration order; for example,
        /// keys "a" and "b" with values 1 and 2 give "{a=1,b=2}", and an empty dictionary gives
        /// "{}".
        /// </summary>
        private string DictionaryToString<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return "{" + string.Join(",", dictionary.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}";
        }

        /// <summary>
        /// Verify password strength : <cref>https://stackoverflow.com/questions/17023727/what-is-a-good-validation-method-for-strong-passwords-in-c-sharp#17026595</cref>.
        /// </summary>
        /// <param name="password">Password to verify</param>
        /// <returns>Negative boolean if NOT strong enought</returns>
        private bool StrongPassword(string password)
        {
            // Needs at least 8 characters and at least one digit, one letter and one other sign;
            // "abcdefg1!" counts 7 letters, 1 digit and 1 sign and passes, while "abcdefgh" has no
            // digit or sign and fails.
            if (password.Length < 8)
            {
                return false;
            }

            int countNumbers = 0;
            int countSigns = 0;
            int countLetters = 0;

            for (int i = 0; i < password.Length; i++)
            {
                if (Char.IsDigit(password[i]))
                {
                    countNumbers++;
                }
                else if (!Char.IsLetterOrDigit(password[i]))
                {
                    countSigns++;
                }
                else
                {
                    countLetters++;
                }
            }

            return countNumbers > 0 && countSigns > 0 && countLetters > 0;
        }

        public void Validate()
        {
            // An empty first or last name stops the save before anything changes; both names also
            // form the practitioner's file name below.
            if(Nom.text == string.Empty || Prenom.text == string.Empty)
            {
                return;
            }
            // A new password that is not confirmed, or too weak under the strong policy, is refused as
            // an empty name is: nothing is saved and the unsaved marks stay.
            if (Password.text != Password_Confirmation.text
                || (InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength == GPManagerSettings.Strength.Strong && Password.text != string.Empty && !StrongPassword(Password.text)))
            {
                return;
            }
            // The file is named after the names: the one under the old names is renamed to the new ones, then written below.
            string fileName = InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json";
            string newFileName = InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + Prenom.text + "." + Nom.text + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json";
            if (fileName != newFileName && System.IO.File.Exists(fileName))
            {
                System.IO.File.Move(fileName, newFileName);
            }
            // The names are assigned only after the rename, since fileName was built from the old
            // values.
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName = Nom.text;
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName = Prenom.text;
            // The password changes only under the Standard policy, or under Strong with a strong
            // text; under Strong an empty box fails StrongPassword and leaves the stored password
            // as it was.
            if ((InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength == GPManagerSettings.Strength.Strong && StrongPassword(Password.text))
                || InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength == GPManagerSettings.Strength.Standard)
            {
                if (SceneScript.EncodePasswordToBase64(Password.text) == SceneScript.EncodePasswordToBase64(Password_Confirmation.text))
                {
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Password = SceneScript.EncodePasswordToBase64(Password.text);
                }
                // Under Standard, two empty boxes first store the encoding of an empty text at the
                // check above and then an empty string here, so saving without typing a password
                // clears it.
                if(Password.text == string.Empty && Password_Confirmation.text == string.Empty)
                {
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Password = string.Empty;
                }
            }
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.Address = Adresse.text;
            try
            {
                // A text that does not parse as an integer, empty included, is stored as -1, which
                // OnEnable shows as an empty box.
                InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.ZipCode = Int32.Parse(CodePostal.text);
            }
            catch (Exception)
            {
                InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.ZipCode = -1;
            }
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.City = Ville.text;
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.PhoneNumber = Telephone.text;
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.Mail = Mail.text;
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Adeli = ADELI.text;
            // The speciality is matched by name; an unknown name creates and registers a new
            // entry, whose constructor writes its file unless the name is empty or already taken.
            ASpeciality tmp = InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.value == specialite.inputField.text);
            if (tmp == null)
            {
                tmp = new ASpeciality(specialite.inputField.text);
                InterfaceManager.singleton.sceneScript.GPManager.specialities.Add(tmp);
            }
            // Only the Id is kept on the practitioner, which is why OnEnable looks the name up
            // again.
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Specialty = tmp.Id;
            // partage
            List<string> sharedPractionners = new List<string>();
            // Only selected options are kept, by their "LastName FirstName" labels, and the result
            // replaces the whole previous list.
            foreach(MultipleChoiceDropdown.DataItem data in partage.Options)
            {
                if(data.Selected)
                {
                    sharedPractionners.Add(data.Data.text);
                }
            }
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.InformationsSharedWith = sharedPractionners;
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.AdditionalNotes = notes.text;
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SecretQuestion = questionSecrete.text;
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.SecretAnswer = reponseSecrete.text;

            // The file is written under the new names, the same path as newFileName, so the
            // renamed file is overwritten with the updated practitioner.
            CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName
                + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json"
                , InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);

            Debug.Log("Validate");
            // Resetting the baseline clears the unsaved marks on the next UnsavedFeedback run.
            CopyToPrevious();
        }

        public void ButtonProfile()
        {
        }
    }
}
