/*
 * Drives the login screen: signing in, creating accounts, resetting a forgotten password,
 * remembering the last user, and starting an external updater. Start checks a date stored in
 * updater.lock to decide whether to launch the updater, then fills the username field with the
 * remembered practitioner after the first frame. Update runs every frame: it rebuilds the name
 * list, shows or hides account controls, polls the updater process and reports lockout state.
 * LogIn, NewAccount and ForgotPassword validate input, save changed practitioners as JSON, and
 * raise error flags plus a timer that Animation fades back out. LoadInformation must run before
 * ForgotPassword, since it selects the practitioner the reset applies to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Interface
{
    public class LoginPanel : MonoBehaviour
    {
        /// <summary>
        /// Written into every entry of softwareVersion_texts by Start.
        /// </summary>
        public string softwareVersion = "0.0.0";

        /// <summary>
        /// Login fields; the typed name is matched against "LastName FirstName" of each
        /// practitioner.
        /// </summary>
        public InputFieldDropdown username;
        public InputField password;

        /// <summary>
        /// Account creation fields read by NewAccount.
        /// </summary>
        public InputField new_usernameFirstName;
        public InputField new_usernameLastName;
        public InputField new_password;
        public InputField new_password_confirmation;

        /// <summary>
        /// Password reset controls; lost_question is filled by LoadInformation, the rest are
        /// checked by ForgotPassword.
        /// </summary>
        public GameObject lostPasswordButton;
        public Text lost_question;
        public InputField lost_answer;
        public InputField lost_password;
        public InputField lost_password_confirmation;

        /// <summary>
        /// Button images whose color tracks the error timer of their form in Animation.
        /// </summary>
        public Image image_button_login;
        public Image image_button_newUser;
        public Image image_button_forgot;

        public Toggle toggle_rememberMe;
        bool previous_toggle_rememberMe;
        Practionner previous_selectedPractionner;

        /// <summary>
        /// Color a field and its button take at the start of an error fade; _initialColor is the
        /// login button's color captured in Start and used as the resting color for every field.
        /// </summary>
        public Color failColor;

        Color _initialColor;

        /// <summary>
        /// Each error timer is set to 1 on failure and reduced by deltaTime times this speed, so at
        /// 5 a fade lasts 0.2 seconds; a negative timer means idle.
        /// </summary>
        public float animationSpeed = 5;
        float _transitionTimer_login = -1;
        float _transitionTimer_newUser = -1;
        float _transitionTimer_forgot = -1;

        public Text[] softwareVersion_texts;

        /// <summary>
        /// Per-field error flags; each stays set until its form's timer drops below zero, and while
        /// set it also blocks that form's next submission.
        /// </summary>
        bool _error_username;
        bool _error_password;
        bool _error_newUsernameFirstName;
        bool _error_newUsernameLastName;
        bool _error_newPassword;
        bool _error_newPasswordConfirmation;
        bool _error_lostAnswer;
        bool _error_lostPasswordConfirmation;

        /// <summary>
        /// Practitioner chosen by LoadInformation and changed by ForgotPassword.
        /// </summary>
        Practionner _practitionner_lost;

        /// <summary>
        /// Raised respectively after a successful login, account creation and password reset.
        /// </summary>
        public UnityEngine.Events.UnityEvent onLogIn;
        public UnityEngine.Events.UnityEvent onSignIn;
        public UnityEngine.Events.UnityEvent onNewPassword;

        private void Start()
        {
            // Housekeeping first, then the updater check, before any UI state is set up.
            LogManager.RemoveOlds();

            bool canOpenUpdater = CanOpenUpdater();
            Debug.Log("Allow updater : " + allowUpdater);
            Debug.Log("Can open updater : " + canOpenUpdater);
            if (allowUpdater && canOpenUpdater)
            {
                Debug.Log("Start Updater");
                StartUpdater();
            }

            _initialColor = image_button_login.color;
            previous_toggle_rememberMe = !toggle_rememberMe.isOn;
            previous_selectedPractionner = null;

            // Deferred to a coroutine so the lookup happens at the end of the first frame rather
            // than during Start.
            StartCoroutine(LoadRememberedPractitioner());

            foreach(Text t in softwareVersion_texts)
            {
                t.text = softwareVersion;
            }
        }

        /// <summary>
        /// Writes updater.lock one folder above the data folder, or two if that parent is named
        /// "Updater", holding midnight of today plus deltaDays as text. If building the date
        /// throws, the current time is written instead.
        /// </summary>
        public static void CreateUpdaterLock(int deltaDays)
        {
            DirectoryInfo dir = new DirectoryInfo(Application.dataPath).Parent;
            if (dir.Name == "Updater")
            {
                dir = dir.Parent;
            }
            Debug.Log("Write updater : " + (dir.FullName + "/updater.lock"));

            // The writer opens before the date is computed, so the file is truncated even if the
            // date step fails.
            StreamWriter s = new StreamWriter(dir.FullName + "/updater.lock", false, Encoding.GetEncoding(1252));

            Debug.Log(DateTime.Now.Year);
            Debug.Log(DateTime.Now.Month);
            Debug.Log(DateTime.Now.Day);
            Debug.Log(DateTime.Now.Day + deltaDays);

            DateTime dd = DateTime.Now;
            try
            {
                // Time is reset to midnight so the stored date compares at day granularity.
                dd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                dd = dd.AddDays(deltaDays);
                Debug.Log("OK");
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            s.Write(dd.ToString());
            s.Close();
        }

        /// <summary>
        /// Returns false only while updater.lock holds a readable date later than now; a missing,
        /// empty or malformed file, or any exception, yields true. The relative path is resolved
        /// against the current working directory.
        /// </summary>
        private bool CanOpenUpdater()
        {
            if (!File.Exists("updater.lock"))
            {
                Debug.Log("Can't find file updater.lock -> return true");
                return true;
            }
            StreamReader reader = null;
            string line = string.Empty;
            try
            {
                reader = new StreamReader("updater.lock");
                line = reader.ReadLine();
                reader.Close();
                reader = null;



                if (line == null || line == string.Empty)
                {
                    Debug.Log("Empty file updater.lock -> return true");
                    return true;
                }

                // Only the first space-separated token is used, so a trailing time part such as
                // "hh:mm:ss" is ignored.
                string[] splits = line.Split(' ');
                if (splits.Length < 1)
                {
                    Debug.Log("Empty splits in updater.lock -> return true : " + line);
                    return true;
                }

                // The date token is read as day/month/year: element 0 is the day, 1 the month, 2
                // the year.
                string[] lockDate = splits[0].Split('/');
                if (lockDate.Length < 3)
                {
                    Debug.Log("Not enought split elements in updater.lock -> return true : " + line + " (" + lockDate.Length + ")");
                    return true;
                }

                // An unparsable part becomes 0 through Parse, which makes the DateTime constructor
                // throw, so the catch block deletes the lock and returns true.
                DateTime wantedDate = new DateTime(Parse<int>(lockDate[2], 0), Parse<int>(lockDate[1], 0), Parse<int>(lockDate[0], 0), 0, 0, 0);

                Debug.Log("Wanted date : " + wantedDate.ToString() + " current date : " + DateTime.Now.ToString() + " comparaison = " + DateTime.Now.CompareTo(wantedDate));

                // CompareTo returns a non-negative value once the current time has reached the
                // stored midnight, which reopens the updater.
                if (DateTime.Now.CompareTo(wantedDate) >= 0)
                {
                    Debug.Log("Current date >= wanted date -> return true");
                    return true;
                }

                Debug.Log("Current date < wanted date -> return false");
                return false;
            }
            catch (Exception e)
            {
                if (reader != null) reader.Close();
                // A lock that could not be read is removed so the next start does not fail on it
                // again.
                if (File.Exists("updater.lock")) File.Delete("updater.lock");

                Debug.Log("Exception catched -> return true");
                Debug.LogException(e);
                return true;
            }
        }

        /// <summary>
        /// Must be true, in addition to CanOpenUpdater, for Start to launch the updater.
        /// </summary>
        public bool allowUpdater;

        /// <summary>
        /// Launches Updater.exe from the Updater folder beside the data folder, if present, and
        /// shows the wait panel. If the process cannot be obtained or has already exited,
        /// updater.lock is deleted so the next check allows a launch again.
        /// </summary>
        public void StartUpdater()
        {
            string updaterPath = Application.dataPath + "/../Updater/Updater.exe";
            if (File.Exists(updaterPath))
            {
                panel_waitForUpdate.SetActive(true);
                Debug.Log("Path : " + updaterPath);
                _updater = Process.Start(updaterPath);

                if (_updater == null || _updater != null && _updater.HasExited)
                {
                    Debug.Log("Can't open updater");
                    if (File.Exists("updater.lock")) File.Delete("updater.lock");
                }
            }
        }

        /// <summary>
        /// Kept so IsUpdaterClosed, polled every frame from Update, can detect when the process
        /// exits.
        /// </summary>
        Process _updater = null;

        public GameObject panel_waitForUpdate;

        /// <summary>
        /// Hides the wait panel once the started process has exited; returns false when no process
        /// was started.
        /// </summary>
        bool IsUpdaterClosed()
        {
            if (_updater != null && _updater.HasExited)
            {
                panel_waitForUpdate.SetActive(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shown only when the global settings require strong passwords, matching the check in
        /// NewAccount.
        /// </summary>
        public GameObject passwordRequirement;

        /// <summary>
        /// Per-frame refresh; the name list, the lockout text and the updater state are all
        /// recomputed from current data rather than from events.
        /// </summary>
        private void Update()
        {
            buttonNewAccount.SetActive(!InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.blockUserCreation);


            passwordRequirement.gameObject.SetActive(
                InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength == GPManagerSettings.Strength.Strong);

            Animation();

            // The dropdown options are cleared and rebuilt in "LastName FirstName" form each
            // frame, then sorted with string.CompareTo.
            username.options.Clear();
            foreach (Practionner p in InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners)
            {
                username.options.Add(p.UserInformations.LastName + " " + p.UserInformations.FirstName);
            }
            username.options.Sort((string x, string y) => { return x.CompareTo(y); });

            // Case-insensitive prefix match, so partial input selects the first practitioner in
            // list order whose full name starts with it; LogIn, by contrast, requires an exact
            // match.
            Practionner prac = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => (x.UserInformations.LastName + " " + x.UserInformations.FirstName).StartsWith(username.inputField.text, true, null));

            lostPasswordButton.SetActive(prac != null && username.inputField.text != string.Empty);


            IsUpdaterClosed();

            if (prac != null)
            {
                // With lockout disabled the counters are cleared every frame, so no lock can build
                // up in the UI.
                if (!InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.accountLockout)
                {
                    prac.passwordAttemps = 0;
                    prac.lockedAtDate = string.Empty;
                }

                DateTime lockedDate = DateTime.Now;
                try
                {
                    // An empty or unparsable lock date leaves lockedDate at now, which makes check
                    // false.
                    lockedDate = DateTime.Parse(prac.lockedAtDate);
                }
                catch (Exception)
                {

                }
                bool attemps = prac.passwordAttemps > 0;
                bool hasDate = !string.IsNullOrEmpty(prac.lockedAtDate);
                bool check = lockedDate.AddHours(1) <= DateTime.Now;

                lockedAccount.gameObject.SetActive(attemps);

                // Shows remaining attempts when there are failures but no lock date, or when a
                // lock date is over an hour old; otherwise the account counts as locked. Example:
                // 2 failures and no date gives 4 - 2 = 2 attempts remaining.
                if ((attemps && !hasDate && !check) || (attemps && hasDate && check))
                {
                    lockedAccount_text.text = LocalizationManager.GetTranslation("AttempsRemaining").Replace("XXX", Mathf.Max(1, (4 - prac.passwordAttemps)).ToString());
                }
                else
                {
                    // Minutes left of the one-hour lock, floored; locked 20 minutes ago gives
                    // floor(40) = 40, and Max keeps the shown value at 1 or more.
                    int wait = Mathf.FloorToInt((float)(lockedDate.AddHours(1) - DateTime.Now).TotalMinutes);
                    lockedAccount_text.text = LocalizationManager.GetTranslation("AccountLockedWaitFor").Replace("XXX", Mathf.Max(1, wait).ToString());
                }
            }

            if (prac == null || username.inputField.text == string.Empty)
            {
                lockedAccount.gameObject.SetActive(false);
            }
        }

        public GameObject lockedAccount;
        public Text lockedAccount_text;

        public GameObject buttonNewAccount;

        /// <summary>
        /// Looks up the practitioner for the password reset with the same prefix match as Update
        /// and shows their secret question. When nothing matches, the previous question text stays
        /// in place.
        /// </summary>
        public void LoadInformation()
        {
            Debug.Log("LoadInformations");
            string practitioner = username.inputField.text;
            _practitionner_lost = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => (x.UserInformations.LastName + " " + x.UserInformations.FirstName).StartsWith(practitioner, true, null));
            if (_practitionner_lost != null)
            {
                lost_question.text = _practitionner_lost.SecretQuestion;
            }

            // With no question, a language-dependent placeholder is shown and the answer field is
            // disabled, so ForgotPassword can only fail.
            if (lost_question.text == string.Empty)
            {
                lost_question.text = (LocalizationManager.CurrentLanguage == "French" ? "Pas de question secrète" : "No secret answer");
                lost_answer.interactable = false;
            }
            else
            {
                lost_answer.interactable = true;
            }
        }

        /// <summary>
        /// Counts down the three form timers and maps each onto a color. A timer of 1 gives
        /// failColor, 0 or below gives _initialColor; flagged fields take the faded color while
        /// unflagged ones stay at _initialColor. Buttons always follow their timer.
        /// </summary>
        private void Animation()
        {
            if (_transitionTimer_login >= 0)
            {
                // Flags are cleared only in the frame after the timer drops below zero, so the
                // field fade ends before the flag resets.
                _transitionTimer_login -= Time.deltaTime * animationSpeed;
            }
            else
            {
                _error_username = _error_password = false;
            }

            if (_transitionTimer_newUser >= 0)
            {
                _transitionTimer_newUser -= Time.deltaTime * animationSpeed;
            }
            else
            {
                _error_newUsernameFirstName = _error_newUsernameLastName = _error_newPassword = _error_newPasswordConfirmation = false;
            }

            if (_transitionTimer_forgot >= 0)
            {
                _transitionTimer_forgot -= Time.deltaTime * animationSpeed;
            }
            else
            {
                _error_lostAnswer = _error_lostPasswordConfirmation = false;
            }

            Color failColor_login = Color.Lerp(_initialColor, failColor, Mathf.Clamp(_transitionTimer_login, 0, 1));
            Color failColor_newUser = Color.Lerp(_initialColor, failColor, Mathf.Clamp(_transitionTimer_newUser, 0, 1));
            Color failColor_forgot = Color.Lerp(_initialColor, failColor, Mathf.Clamp(_transitionTimer_forgot, 0, 1));

            username.gameObject.GetComponent<Image>().color = _error_username ? failColor_login : _initialColor;
            password.gameObject.GetComponent<Image>().color = _error_password ? failColor_login : _initialColor;

            new_usernameFirstName.gameObject.GetComponent<Image>().color = _error_newUsernameFirstName ? failColor_newUser : _initialColor;
            new_usernameLastName.gameObject.GetComponent<Image>().color = _error_newUsernameLastName ? failColor_newUser : _initialColor;
            new_password.gameObject.GetComponent<Image>().color = _error_newPassword ? failColor_newUser : _initialColor;
            new_password_confirmation.gameObject.GetComponent<Image>().color = _error_newPasswordConfirmation ? failColor_newUser : _initialColor;

            lost_answer.gameObject.GetComponent<Image>().color = _error_lostAnswer ? failColor_forgot : _initialColor;
            lost_password.gameObject.GetComponent<Image>().color =
            lost_password_confirmation.gameObject.GetComponent<Image>().color = _error_lostPasswordConfirmation ? failColor_forgot : _initialColor;

            image_button_login.color = failColor_login;
            image_button_newUser.color = failColor_newUser;
            image_button_forgot.color = failColor_forgot;

        }

        /// <summary>
        /// Signs in the exact "LastName FirstName" match. On success it clears the failure
        /// counters, saves the practitioner, optionally remembers it and raises onLogIn. On failure
        /// with lockout enabled it counts the attempt, stamps a lock date from the fourth failure,
        /// saves, and clears CurrentPractionner.
        /// </summary>
        public void LogIn()
        {
            InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner =
                InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.UserInformations.LastName + " " + x.UserInformations.FirstName == username.inputField.text);





            if (username.inputField.text == string.Empty || InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner == null)
            {
                _error_username = true;
                _transitionTimer_login = 1;
            }
            // Both empty typed and stored passwords pass; otherwise the Base64 encoding of the
            // typed text must equal the stored value.
            if (InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner == null ||
                password.text == string.Empty && InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Password != string.Empty ||
                SceneScript.EncodePasswordToBase64(password.text) != InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Password && password.text != string.Empty)
            {
                _error_password = true;
                _transitionTimer_login = 1;
            }

            bool lockOut = false;
            // Only when credentials are valid is the lock date consulted: a date under 60 minutes
            // old refuses the login even with the right password.
            if (!_error_username && !_error_password && InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.lockedAtDate != string.Empty)
            {
                try
                {
                    DateTime lockedDate = DateTime.Parse(InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.lockedAtDate);
                    lockOut = (DateTime.Now - lockedDate).TotalMinutes < 60;
                }
                catch (Exception)
                {
                    // An unparsable lock date is treated as expired.
                    lockOut = false;
                }
                if (!lockOut)
                {
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.passwordAttemps = 0;
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.lockedAtDate = string.Empty;
                    // An expired lock is cleared and saved to
                    // GPDataFolderPath/Practionners/FirstName.LastName;Id.json, the same file
                    // every save in this class writes.
                    CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);
                }
                else
                {
                    // Clearing the current practitioner here also keeps the failure branch below
                    // from counting this attempt.
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner = null;
                }
            }

            if (!_error_username && !_error_password && !lockOut)
            {
                // The remembered ID is written to the global settings only when the toggle is on;
                // turning it off leaves the previous ID stored.
                if (toggle_rememberMe.isOn)
                {
                    InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.PractionnerIDRemembered =
                        InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id;
                    InterfaceManager.singleton.sceneScript.SaveGPGlobalSettings(true);
                }

                InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.passwordAttemps = 0;
                InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.lockedAtDate = string.Empty;
                CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);
                onLogIn.Invoke();
                LogManager.Log("Practitionner logged in : " + username.inputField.text);
            }
            else
                if (username.inputField.text != string.Empty)
            {
                LogManager.Log("Practitionner log error : " + username.inputField.text);
                if (InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner != null && InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.accountLockout)
                {
                    InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.passwordAttemps++;

                    // Greater than 3 means the fourth consecutive failure sets the lock date,
                    // which starts the one-hour wait checked in Update and above.
                    if (InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.passwordAttemps > 3)
                    {
                        InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.lockedAtDate = DateTime.Now.ToString();
                    }
                    CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.FirstName + "." + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.UserInformations.LastName + ";" + InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.Id + ".json", InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner, true);
                }

                InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner = null;
            }

        }

        /// <summary>
        /// Validates the new-user form and creates a practitioner through
        /// InterfaceManager.NewPractitioner when every flag is clear. Does nothing while user
        /// creation is blocked in the global settings.
        /// </summary>
        public void NewAccount()
        {
            if (InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.blockUserCreation)
            {
                return;
            }

            if (new_usernameFirstName.text == string.Empty)
            {
                _error_newUsernameFirstName = true;
                _transitionTimer_newUser = 1;
            }
            if (new_usernameLastName.text == string.Empty)
            {
                _error_newUsernameLastName = true;
                _transitionTimer_newUser = 1;
            }

            if (
                InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.passwordStrength == GPManagerSettings.Strength.Strong &&
                !StrongPassword(new_password.text))
            {
                // A weak password marks both password fields so both flash.
                _error_newPassword = _error_newPasswordConfirmation = true;
                _transitionTimer_newUser = 1;
            }

            if (new_password_confirmation.text != new_password.text)
            {
                _error_newPasswordConfirmation = true;
                _transitionTimer_newUser = 1;
            }

            if (!_error_newUsernameFirstName && !_error_newUsernameLastName && !_error_newPassword && !_error_newPasswordConfirmation)
            {
                Practionner p = new Practionner();
                p.UserInformations.LastName = new_usernameLastName.text;
                p.UserInformations.FirstName = new_usernameFirstName.text;
                // An empty password is stored as empty rather than encoded, which LogIn then
                // accepts with an empty entry.
                if (new_password.text == string.Empty)
                {
                    p.Password = string.Empty;
                }
                else
                {
                    p.Password = SceneScript.EncodePasswordToBase64(new_password.text);
                }

                // The first practitioner created when the list is empty becomes Admin.
                if (InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Count == 0)
                {
                    p.rule = Practionner.Rule.Admin;
                }

                InterfaceManager.singleton.NewPractitioner(p);
                LogManager.Log("Practitionner created : " + p.UserInformations.FirstName + " " + p.UserInformations.LastName);
                onSignIn.Invoke();
            }
        }

        /// <summary>
        /// Strong means at least 8 characters with at least one digit, one letter, and one
        /// character that is neither. Example: "abcdef1!" passes; "abcdefg1" fails for lack of a
        /// special character.
        /// </summary>
        bool StrongPassword(string password)
        {
            if (password.Length < 8) { return false; }

            int digit = 0;
            int special = 0;
            int normal = 0;
            for (int i = 0; i < password.Length; i++)
            {
                if (Char.IsDigit(password[i]))
                {
                    digit++;
                }
                else if (!Char.IsLetterOrDigit(password[i]))
                {
                    special++;
                }
                else
                {
                    normal++;
                }
            }
            return digit > 0 && special > 0 && normal > 0;
        }

        /// <summary>
        /// Sets a new password for the practitioner chosen by LoadInformation once the secret
        /// answer matches exactly (case-sensitive) and both new password fields agree. An empty
        /// stored answer always fails, and an empty new password clears the password.
        /// </summary>
        public void ForgotPassword()
        {
            if (_practitionner_lost == null || _practitionner_lost.SecretAnswer == string.Empty || lost_answer.text != _practitionner_lost.SecretAnswer)
            {
                _error_lostAnswer = true;
                _transitionTimer_forgot = 1;
            }

            if (_practitionner_lost == null || lost_password_confirmation.text != lost_password.text)
            {
                _error_lostPasswordConfirmation = true;
                _transitionTimer_forgot = 1;
            }

            if (!_error_lostAnswer && !_error_lostPasswordConfirmation)
            {
                if (lost_password.text != string.Empty)
                {
                    _practitionner_lost.Password = SceneScript.EncodePasswordToBase64(lost_password.text);
                }
                else
                {
                    _practitionner_lost.Password = string.Empty;
                }
                CommunicationManager.ExportClass(InterfaceManager.singleton.GPDataFolderPath + "/Practionners/" + _practitionner_lost.UserInformations.FirstName + "." + _practitionner_lost.UserInformations.LastName + ";" + _practitionner_lost.Id + ".json", _practitionner_lost, true);
                onNewPassword.Invoke();
            }
        }

        /// <summary>
        /// Waits until the end of the first frame, then fills the username field with the
        /// practitioner whose Id equals the remembered ID, if any.
        /// </summary>
        public IEnumerator LoadRememberedPractitioner()
        {
            yield return new WaitForEndOfFrame();

            Practionner practionner = InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.Id == InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.PractionnerIDRemembered);

            if (practionner != null)
            {
                username.inputField.text = practionner.UserInformations.LastName + " " + practionner.UserInformations.FirstName;
            }

            yield return null;
        }

        /// <summary>
        /// Converts text with the TypeDescriptor converter for T; null, empty or unconvertible
        /// input returns defaultValue.
        /// </summary>
        public static T Parse<T>(string str, T defaultValue = default(T))
        {
            if (str == null || str == string.Empty) { return defaultValue; }

            try
            {
                TypeConverter obj = TypeDescriptor.GetConverter(typeof(T));
                return (T)obj.ConvertFrom(str);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
