/*
 * Drives the practitioner account flows end to end over a data folder created for each test. The
 * constructor points the program at that folder and starts the scene; the helpers then type into
 * and click the log-in screen the way a user would. Results are read back in three places:
 * GPManager in memory, the JSON files on disk through CommunicationManager.ImportClass, and the
 * current log file. The account and admin panels are assembled here from GameObjects and wired
 * with persistent listeners to their handlers. Start can be called again partway through a test to
 * act as a restart over the same data, so settings and accounts must survive it. Engine, the
 * interface singleton and the current directory are process-wide, and Dispose resets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Interface;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Program;

/// <summary>
/// Practitioner accounts on the example's scene over a data folder of each test's own: the log-in
/// screen typed into and clicked, and the account, admin and auto-log-out panels built as the scene
/// holds them.
/// </summary>
public class AccountTests : IDisposable
{
    /// <summary>
    /// A GUID in "N" format gives 32 hex digits with no dashes, so every test gets its own folder
    /// under the temp path.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Field initializers run before the constructor body, so this captures the directory as it was
    /// before the constructor changes it. Dispose restores it from here.
    /// </summary>
    readonly string _cwd = Environment.CurrentDirectory;
    /// <summary>
    /// The program finds this folder through GPData.path, not through the current directory.
    /// </summary>
    string Data => _dir + "/GPData";

    /// <summary>
    /// The order of these steps matters. The folder has to exist, and the process has to be inside
    /// _dir, before the two relative file writes run. Both files have to be written before Start
    /// loads the scene that reads them.
    /// </summary>
    public AccountTests()
    {
        Directory.CreateDirectory(Data);
        Directory.SetCurrentDirectory(_dir);
        File.WriteAllText("GPData.path", Data);
        // The updater test below shows that a date which has not yet been reached gives zero
        // updater starts. This date therefore keeps ordinary tests from launching the updater.
        File.WriteAllText("updater.lock", "01/01/2999");
        Start();
    }

    public void Dispose()
    {
        // Resets the engine first so the next test's Start begins from an empty engine. The old
        // directory is then restored before the whole temp folder, including data and logs, is
        // deleted.
        Engine.Reset();
        Directory.SetCurrentDirectory(_cwd);
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// These shortcuts read the singleton on every access. They therefore follow the scene that
    /// Start has loaded most recently, and they only work after a Start.
    /// </summary>
    static GPManager GP => InterfaceManager.singleton.sceneScript.GPManager;
    static LoginPanel Login => InterfaceManager.singleton.loginPanel;
    /// <summary>
    /// This is the stored form of a password. Tests compare it with the Password field read back
    /// from disk.
    /// </summary>
    static string Encode(string password) => SceneScript.EncodePasswordToBase64(password);
    /// <summary>
    /// Reads whichever file LogManager points to at the moment. Start clears that reference, so
    /// after a restart this reads the new log.
    /// </summary>
    static string Log => File.ReadAllText(LogManager.logFile.FullName);

    /// <summary>A start of the program: the scene loaded anew over the same data folder, a new log file.</summary>
    static void Start()
    {
        // Resets the engine and clears the log file before loading, so each call behaves like a
        // fresh program start over the same data folder. Two frames are then run before the test
        // looks at the scene.
        Engine.Reset();
        LogManager.logFile = null;
        Engine.LoadScene("Main", Program.BuildScene);
        Engine.RunFrames(2);
    }

    /// <summary>Clicks, then runs frames until the form's error marks have faded.</summary>
    static void Click(Component c)
    {
        Engine.Click(c.gameObject);
        Engine.RunFrames(15);
    }

    static void Type(InputField field, string text) => Engine.Type(field.gameObject, text);

    /// <summary>
    /// The confirmation defaults to the password. Returns the account found by first and last name,
    /// or null when List.Find matches none, and the theories use that null to tell whether creation
    /// was refused.
    /// </summary>
    static Practionner NewAccount(string first, string last, string password, string confirmation = null)
    {
        Login.gameObject.SetActive(true);
        Type(Login.new_usernameFirstName, first);
        Type(Login.new_usernameLastName, last);
        Type(Login.new_password, password);
        Type(Login.new_password_confirmation, confirmation ?? password);
        Click(Login.image_button_newUser);
        return GP.PractionnerManager.Practionners.Find(x => x.UserInformations.LastName == last && x.UserInformations.FirstName == first);
    }

    /// <summary>
    /// The name is typed as "Last First", for example "Dupont Jean", which is the form the log-in
    /// tests use. The remember toggle is set directly rather than clicked.
    /// </summary>
    static void LogIn(string name, string password, bool rememberMe = false)
    {
        Login.gameObject.SetActive(true);
        Type(Login.username.inputField, name);
        Type(Login.password, password);
        Login.toggle_rememberMe.isOn = rememberMe;
        Click(Login.image_button_login);
    }

    /// <summary>
    /// The path is built from the names as they are held in memory now. After a rename, a test has
    /// to take the old path before changing anything, as the rename tests do with oldFile.
    /// </summary>
    string FileOf(Practionner p) => Data + "/Practionners/" + p.UserInformations.FirstName + "." + p.UserInformations.LastName + ";" + p.Id + ".json";
    /// <summary>
    /// Reads the file anew each time, so assertions check what was written to disk rather than the
    /// object in memory.
    /// </summary>
    Practionner Saved(Practionner p) => (Practionner)CommunicationManager.ImportClass(FileOf(p), typeof(Practionner));
    GPManagerSettings SavedSettings => (GPManagerSettings)CommunicationManager.ImportClass(Data + "/Settings.json", typeof(GPManagerSettings));

    /// <summary>
    /// The Image is added because the password tests read the field's Image colour to tell saved
    /// from unsaved.
    /// </summary>
    static InputField Field(Transform parent, string name)
    {
        InputField field = Add<InputField>(parent, name);
        field.gameObject.AddComponent<Image>();
        return field;
    }

    /// <summary>
    /// The button calls the named method on target with the optional argument, so Engine.Click goes
    /// through the same persistent-listener path a scene button would.
    /// </summary>
    static Button ButtonTo(Transform parent, string name, UnityEngine.Object target, string method, object argument = null)
    {
        Button button = Add<Button>(parent, name);
        button.onClick.AddPersistentListener(target, method, argument);
        return button;
    }

    /// <summary>
    /// The object is created inactive, so a panel built under it starts closed until a test or
    /// AdminPanelActivation turns it on.
    /// </summary>
    static Transform Panel(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go.transform;
    }

    /// <summary>The account panel, closed: every InputField with its Image, the speciality and sharing dropdowns.</summary>
    static AccountSettings AccountPanel()
    {
        Transform t = Panel("Panel_Account");
        AccountSettings account = t.gameObject.AddComponent<AccountSettings>();
        // Reflection gives every public InputField field of AccountSettings a child named after
        // the field. New InputField fields are filled without changing this helper.
        foreach (var f in typeof(AccountSettings).GetFields().Where(f => f.FieldType == typeof(InputField)))
            f.SetValue(account, Field(t, f.Name));
        // The speciality dropdown holds its own InputField. The test types the speciality into
        // that field.
        account.specialite = Add<InputFieldDropdown>(t, "Specialite");
        account.specialite.inputField = Field(account.specialite.transform, "InputField");
        account.partage = Add<MultipleChoiceDropdown>(t, "Partage");
        account.partage.gameObject.AddComponent<Image>();
        account.popup_saveModifications = new GameObject("Popup_Save");
        return account;
    }

    /// <summary>
    /// The admin panel, closed, with its row prefab (Promote, Demote, Unlock, Buttons/Edit, Buttons/Remove),
    /// the policy controls wired to its handlers, the edit popup (Edit Password shows the password fields)
    /// and the AdminPanelActivation that shows it.
    /// </summary>
    static AdminPanel AdminPanel()
    {
        Transform t = Panel("AdminPanel");
        AdminPanel admin = t.gameObject.AddComponent<AdminPanel>();
        admin.content = new GameObject("Content").transform;
        admin.content.SetParent(t);
        // The row prefab lives under a separate inactive Prefabs object, not under content. Row
        // looks only in content, so the template itself is never matched.
        PractitionnerAdminListElement row = Add<PractitionnerAdminListElement>(Panel("Prefabs"), "Row");
        row.labelName = Add<Text>(row.transform, "Name");
        // Index 0 is Promote and index 1 is Demote. AdminRowsPromoteDemoteAndUnlock relies on this
        // order.
        row.RuleSwitchButton = new[] { ButtonTo(row.transform, "Promote", row, "Promote"), ButtonTo(row.transform, "Demote", row, "Demote") };
        row.UnlockButton = ButtonTo(row.transform, "Unlock", row, "Unlock");
        // Edit and Remove get no listeners here. The tests find them by the paths Buttons/Edit and
        // Buttons/Remove, so these names must stay as they are.
        Transform buttons = new GameObject("Buttons").transform;
        buttons.SetParent(row.transform);
        Add<Button>(buttons, "Edit");
        Add<Button>(buttons, "Remove");
        admin.template = row;
        admin.passwordStrength = Add<Dropdown>(t, "PasswordStrength");
        // The option order sets the meaning of the index: value 0 is Standard and value 1 is
        // Strong, which the policy test sets through passwordStrength.value = 1.
        admin.passwordStrength.AddOptions(new List<string> { "Standard", "Strong" });
        admin.passwordStrength.onValueChanged.AddPersistentListener(admin, "SetPasswordStrength");
        admin.toggleLockCreation = Add<Toggle>(t, "LockCreation");
        admin.toggleLockCreation.onValueChanged.AddPersistentListener(admin, "LockUserCreation");
        admin.toggleAccountLockout = Add<Toggle>(t, "AccountLockout");
        admin.toggleAccountLockout.onValueChanged.AddPersistentListener(admin, "AccountLockout");
        admin.toggleAutoLogout = Add<Toggle>(t, "AutoLogout");
        admin.toggleAutoLogout.onValueChanged.AddPersistentListener(admin, "AutoLogOut");
        EditPractitionnerPopup popup = Add<EditPractitionnerPopup>(t, "EditPopup");
        popup.gameObject.SetActive(false);
        popup.inputFieldFirstName = Field(popup.transform, "FirstName");
        popup.inputFieldLastName = Field(popup.transform, "LastName");
        popup.inputFieldPassword = Field(popup.transform, "Password");
        popup.inputFieldConfirmation = Field(popup.transform, "Confirmation");
        // With two listeners on EditPassword, one click turns on both the password field and the
        // confirmation field.
        popup.EditPassword = ButtonTo(popup.transform, "EditPassword", popup.inputFieldPassword.gameObject, "SetActive", true);
        popup.EditPassword.onClick.AddPersistentListener(popup.inputFieldConfirmation.gameObject, "SetActive", true);
        popup.validateButton = ButtonTo(popup.transform, "Validate", popup, "OnValidatePressed");
        admin.editPractitionnerPopup = popup;
        // Whether the admin panel opens is decided by this component.
        // AdminPanelShowsForAnAdminOrWhileNoAdminExists checks the three cases.
        new GameObject("Button_Admin").AddComponent<AdminPanelActivation>().target = admin.gameObject;
        // Two frames are run so that the admin panel is already shown or hidden, and its rows are
        // in content, when it is returned.
        Engine.RunFrames(2);
        return admin;
    }

    /// <summary>
    /// Single throws when content holds no row, or more than one row, for that practitioner's id.
    /// </summary>
    static PractitionnerAdminListElement Row(AdminPanel admin, Practionner p) =>
        admin.content.Cast<Transform>().Select(x => x.GetComponent<PractitionnerAdminListElement>()).Single(x => x.practitionnerID == p.Id);

    // ---- new account ----

    [Fact]
    public void NewAccountFromTheLogInScreenMakesTheFirstOneAdminAndWritesItsFile()
    {
        // The first account created becomes both current and admin, and the log-in screen closes.
        Practionner first = NewAccount("Jean", "Dupont", "secret");

        Assert.Same(first, GP.CurrentPractionner);
        Assert.Equal(Practionner.Rule.Admin, first.rule);
        Assert.False(Login.gameObject.activeSelf);
        // The raw file text must not contain the last name in plain form, yet ImportClass still
        // reads the account back.
        Assert.DoesNotContain("Dupont", File.ReadAllText(FileOf(first)));
        Assert.Equal(Encode("secret"), Saved(first).Password);
        Assert.Contains("Practitionner created : Jean Dupont", Log);

        // An empty password is accepted under the default strength and stays an empty string
        // rather than being encoded. The new account replaces the current one and is Standard.
        Practionner second = NewAccount("Marie", "Curie", "");
        Assert.Equal(Practionner.Rule.Standard, Saved(second).rule);
        Assert.Equal(string.Empty, second.Password);
        Assert.Same(second, GP.CurrentPractionner);
    }

    /// <summary>
    /// Worked cases under Strong: "abcdef1!" has 8 characters with a letter, a digit and a symbol,
    /// and passes. "abcde1!" has 7 characters and fails. The other three each lack either the
    /// digit, the symbol or the letters. Under Standard, a single character passes.
    /// </summary>
    [Theory]
    [InlineData(GPManagerSettings.Strength.Strong, "abcdef1!", true)]
    [InlineData(GPManagerSettings.Strength.Strong, "abcde1!", false)]
    [InlineData(GPManagerSettings.Strength.Strong, "abcdefg1", false)]
    [InlineData(GPManagerSettings.Strength.Strong, "abcdefg!", false)]
    [InlineData(GPManagerSettings.Strength.Strong, "1234567!", false)]
    [InlineData(GPManagerSettings.Strength.Standard, "a", true)]
    public void NewAccountFollowsThePasswordStrength(GPManagerSettings.Strength strength, string password, bool created)
    {
        GP.GlobalSettings.passwordStrength = strength;
        Engine.RunFrame();
        // One frame after the setting changes, the requirement hint must be shown exactly when the
        // strength is Strong.
        Assert.Equal(strength == GPManagerSettings.Strength.Strong, Login.passwordRequirement.activeSelf);

        Assert.Equal(created, NewAccount("Jean", "Dupont", password) != null);
        Assert.Equal(created, Directory.GetFiles(Data + "/Practionners").Length == 1);
    }

    [Theory]
    [InlineData("", "Dupont", "pw")]
    [InlineData("Jean", "", "pw")]
    [InlineData("Jean", "Dupont", "other")]
    public void NewAccountNeedsBothNamesAndTheConfirmation(string first, string last, string confirmation)
    {
        // Each row leaves exactly one rule unmet: an empty first name, an empty last name, or a
        // confirmation that differs. No account may exist and the log-in panel must stay open.
        NewAccount(first, last, "pw", confirmation);
        Assert.Empty(GP.PractionnerManager.Practionners);
        Assert.True(Login.gameObject.activeSelf);
    }

    [Fact]
    public void BlockUserCreationHidesTheButtonAndRefusesNewAccounts()
    {
        // The setting takes effect after one frame. Login.NewAccount is then called directly
        // because its button is hidden.
        GP.GlobalSettings.blockUserCreation = true;
        Engine.RunFrame();
        Assert.False(Login.buttonNewAccount.activeSelf);
        Type(Login.new_usernameFirstName, "Jean");
        Type(Login.new_usernameLastName, "Dupont");
        Login.NewAccount();
        Assert.Empty(GP.PractionnerManager.Practionners);
    }

    // ---- log in ----

    [Fact]
    public void LogInRemembersThePractitionerForTheNextStart()
    {
        Practionner p = NewAccount("Jean", "Dupont", "secret");
        InterfaceManager.singleton.LogOut();

        // The log-in must record the remembered id in Settings.json. After a restart, the name is
        // filled in again but nobody is logged in.
        LogIn("Dupont Jean", "secret", rememberMe: true);

        Assert.Same(p, GP.CurrentPractionner);
        Assert.False(Login.gameObject.activeSelf);
        Assert.Equal(p.Id, SavedSettings.PractionnerIDRemembered);
        Assert.Contains("Practitionner logged in : Dupont Jean", Log);
        Start();
        Assert.Equal("Dupont Jean", Login.username.inputField.text);
        Assert.Null(GP.CurrentPractionner);
    }

    [Theory]
    [InlineData("Dupont Jean", "wrong")]
    [InlineData("Dupont", "secret")]
    [InlineData("Martin Paul", "secret")]
    public void LogInRefusesAWrongNameOrPassword(string name, string password)
    {
        // The rows are a wrong password, a last name alone, and an unknown name. The log line
        // carries the name exactly as it was typed.
        NewAccount("Jean", "Dupont", "secret");
        InterfaceManager.singleton.LogOut();
        LogIn(name, password);
        Assert.Null(GP.CurrentPractionner);
        Assert.True(Login.gameObject.activeSelf);
        Assert.Contains("Practitionner log error : " + name, Log);
    }

    [Fact]
    public void LockoutCountsFailuresAndLocksTheAccountForAnHour()
    {
        // Worked case with lockout on: three failures are saved as passwordAttemps 3 and the
        // screen shows "1 attempt(s) remaining". The fourth failure sets lockedAtDate and shows 59
        // minutes. The right password is then refused until the lock date is moved back 61
        // minutes. After that the log-in succeeds and both counters are cleared on disk.
        Practionner p = NewAccount("Jean", "Dupont", "secret");
        InterfaceManager.singleton.LogOut();
        GP.GlobalSettings.accountLockout = true;

        for (int i = 0; i < 3; i++)
            LogIn("Dupont Jean", "wrong");
        Assert.Equal(3, Saved(p).passwordAttemps);
        Assert.True(Login.lockedAccount.activeSelf);
        Assert.Equal("Wrong password: 1 attempt(s) remaining", Login.lockedAccount_text.text);

        LogIn("Dupont Jean", "wrong");
        Assert.NotEqual(string.Empty, Saved(p).lockedAtDate);
        Assert.Equal("Account locked, try again in 59 minute(s)", Login.lockedAccount_text.text);
        LogIn("Dupont Jean", "secret");
        Assert.Null(GP.CurrentPractionner);

        // Only the account in memory is backdated, and the log-in that follows reads it from
        // there.
        p.lockedAtDate = DateTime.Now.AddMinutes(-61).ToString();
        LogIn("Dupont Jean", "secret");
        Assert.Same(p, GP.CurrentPractionner);
        Assert.Equal(0, Saved(p).passwordAttemps);
        Assert.Equal(string.Empty, Saved(p).lockedAtDate);
    }

    [Fact]
    public void WithoutLockoutFailuresAreNotCounted()
    {
        // With lockout off, five failures leave the in-memory counter at 0, no lock message
        // appears, and the right password still works.
        Practionner p = NewAccount("Jean", "Dupont", "secret");
        InterfaceManager.singleton.LogOut();
        for (int i = 0; i < 5; i++)
            LogIn("Dupont Jean", "wrong");
        Assert.Equal(0, p.passwordAttemps);
        Assert.False(Login.lockedAccount.activeSelf);
        LogIn("Dupont Jean", "secret");
        Assert.Same(p, GP.CurrentPractionner);
    }

    // ---- forgotten password ----

    [Fact]
    public void ForgotPasswordAsksTheSecretQuestionAndSavesTheNewPassword()
    {
        // The secret question and answer are set only in memory before logging out.
        Practionner p = NewAccount("Jean", "Dupont", "secret");
        p.SecretQuestion = "Ville ?";
        p.SecretAnswer = "Lyon";
        InterfaceManager.singleton.LogOut();
        Login.gameObject.SetActive(true);
        // Only "Dup" is typed. After one frame and the lost-password click, Jean Dupont's question
        // is shown and the answer field is usable.
        Type(Login.username.inputField, "Dup");
        Engine.RunFrame();
        Click(Login.lostPasswordButton.GetComponent<Button>());
        Assert.Equal("Ville ?", Login.lost_question.text);
        Assert.True(Login.lost_answer.interactable);

        Type(Login.lost_answer, "Lyon");
        Type(Login.lost_password, "nouveau");
        Type(Login.lost_password_confirmation, "nouveau");
        Click(Login.image_button_forgot);

        Assert.Equal(Encode("nouveau"), Saved(p).Password);
        LogIn("Dupont Jean", "nouveau");
        Assert.Same(p, GP.CurrentPractionner);
    }

    [Theory]
    [InlineData("Ville ?", "Lyon", "Paris", "nouveau")]
    [InlineData("Ville ?", "Lyon", "Lyon", "autre")]
    [InlineData("", "", "", "nouveau")]
    public void ForgotPasswordNeedsTheAnswerAndTheConfirmation(string question, string answer, string typed, string confirmation)
    {
        // The rows are a wrong answer, a mismatched confirmation, and an account with no question
        // or answer at all. In each case the saved password must stay "secret".
        Practionner p = NewAccount("Jean", "Dupont", "secret");
        p.SecretQuestion = question;
        p.SecretAnswer = answer;
        InterfaceManager.singleton.LogOut();
        Login.gameObject.SetActive(true);
        Type(Login.username.inputField, "Dupont Jean");
        // Loads the lost-password information directly instead of going through a frame and the
        // button.
        Login.LoadInformation();
        Type(Login.lost_answer, typed);
        Type(Login.lost_password, "nouveau");
        Type(Login.lost_password_confirmation, confirmation);
        Click(Login.image_button_forgot);
        Assert.Equal(Encode("secret"), Saved(p).Password);
    }

    // ---- log out ----

    [Fact]
    public void LogOutClearsThePractitionerAndThePatient()
    {
        // An empty password is enough here. The patient and the search text are set so the test
        // can check that log-out clears them.
        NewAccount("Jean", "Dupont", "");
        GP.CurrentPatient = new Patient();
        InterfaceManager.singleton.patientSearchBar.inputField.text = "Durand";

        InterfaceManager.singleton.LogOut();

        Assert.Null(GP.CurrentPractionner);
        Assert.Null(GP.CurrentPatient);
        Assert.Equal(string.Empty, InterfaceManager.singleton.patientSearchBar.inputField.text);
        Assert.Contains("Practitionner logged out : Jean Dupont", Log);
    }

    [Theory]
    [InlineData(true, 0, true)]
    [InlineData(true, 1, false)]
    [InlineData(false, 0, false)]
    public void AutoLogOutFiresAfterTheInactivityTime(bool automaticLogout, int minutes, bool loggedOut)
    {
        // With automatic log-out on, a limit of 0 minutes logs out within three frames. A limit of
        // 1 minute is not reached within them. With the setting off, no log-out happens.
        NewAccount("Jean", "Dupont", "");
        GP.GlobalSettings.automaticLogout = automaticLogout;
        AutoLogOut auto = new GameObject("AutoLogOut").AddComponent<AutoLogOut>();
        auto.maximalInativityDuration = minutes;
        auto.OnLogOut = new UnityEvent();
        // The component's event is wired to the same LogOut that the other tests call.
        auto.OnLogOut.AddPersistentListener(InterfaceManager.singleton, "LogOut");
        Engine.RunFrames(3);
        Assert.Equal(loggedOut, GP.CurrentPractionner == null);
    }

    // ---- account settings ----

    [Fact]
    public void AccountSettingsLoadsAndSavesTheAccount()
    {
        // Jean is created last, so he is current. Marie exists so that the sharing list has
        // someone besides the current account.
        Practionner marie = NewAccount("Marie", "Curie", "");
        Practionner p = NewAccount("Jean", "Dupont", "secret");
        string oldFile = FileOf(p);
        AccountSettings account = AccountPanel();
        // The panel is opened, closed and opened again before any frame runs, and it must still
        // show Jean's last name.
        account.gameObject.SetActive(true);
        account.gameObject.SetActive(false);
        account.gameObject.SetActive(true);
        Engine.RunFrame();
        Assert.Equal("Dupont", account.Nom.text);
        // The sharing options list the other practitioners as "Last First" and leave out the
        // current one.
        Assert.Equal(new[] { "Curie Marie" }, account.partage.Options.Select(x => x.Data.text));

        Type(account.Nom, "Durand");
        Type(account.Adresse, "1 rue Neuve");
        Type(account.CodePostal, "69000");
        Type(account.ADELI, "123456789");
        Type(account.specialite.inputField, "ORL");
        account.partage.Options[0].Selected = true;
        Type(account.notes, "notes");
        Type(account.questionSecrete, "Ville ?");
        Type(account.reponseSecrete, "Lyon");
        Type(account.Password, "nouveau");
        Type(account.Password_Confirmation, "nouveau");
        account.Validate();

        // Changing the last name changes the file name. The file under the old name must be gone.
        Assert.False(File.Exists(oldFile));
        Practionner saved = Saved(p);
        Assert.Equal("Durand", saved.UserInformations.LastName);
        Assert.Equal("1 rue Neuve", saved.UserInformations.Address);
        // The postcode typed as text is saved as the number 69000.
        Assert.Equal(69000, saved.UserInformations.ZipCode);
        Assert.Equal("123456789", saved.Adeli);
        Assert.Equal(new[] { "Curie Marie" }, saved.InformationsSharedWith);
        Assert.Equal(("notes", "Ville ?", "Lyon"), (saved.AdditionalNotes, saved.SecretQuestion, saved.SecretAnswer));
        Assert.Equal(Encode("nouveau"), saved.Password);

        InterfaceManager.singleton.LogOut();
        LogIn("Curie Marie", "");
        account.gameObject.SetActive(false);
        account.gameObject.SetActive(true);
        // Marie changes only her telephone with the password fields left empty, and her empty
        // password must stay empty on disk.
        Type(account.Telephone, "0102");
        account.Validate();
        Assert.Equal(string.Empty, Saved(marie).Password);
        // After the restart, both accounts load from disk. The speciality typed as "ORL" is saved
        // as the Id of the matching entry in GP.specialities.
        Start();
        Assert.Equal(2, GP.PractionnerManager.Practionners.Count);
        Assert.Equal(GP.specialities.Single(x => x.value == "ORL").Id, saved.Specialty);
    }

    [Theory]
    [InlineData(GPManagerSettings.Strength.Strong, "faible", "faible", false)]
    [InlineData(GPManagerSettings.Strength.Strong, "abcdef1!", "abcdef1!", true)]
    [InlineData(GPManagerSettings.Strength.Standard, "faible", "faible", true)]
    [InlineData(GPManagerSettings.Strength.Standard, "faible", "autre", false)]
    public void AccountSettingsChangesThePasswordUnderThePasswordStrength(GPManagerSettings.Strength strength, string password, string confirmation, bool changed)
    {
        Practionner p = NewAccount("Jean", "Dupont", "secret");
        // The strength is set after Jean's account exists, so it only governs the change of
        // password.
        GP.GlobalSettings.passwordStrength = strength;
        AccountSettings account = AccountPanel();
        account.gameObject.SetActive(true);
        Type(account.Password, password);
        Type(account.Password_Confirmation, confirmation);
        account.Validate();
        Engine.RunFrame();
        Assert.Equal(Encode(changed ? password : "secret"), Saved(p).Password);
        // A saved password puts the field's Image back to colorBase. A refused password leaves it
        // colorUnsaved.
        Assert.Equal(changed ? account.colorBase : account.colorUnsaved, account.Password.GetComponent<Image>().color);
    }

    [Fact]
    public void AccountSettingsKeepsEverythingWhenANameIsEmpty()
    {
        // While the last name is empty, Validate saves nothing, not even the city typed in the
        // same pass. Once the name is restored, the city is saved.
        Practionner p = NewAccount("Jean", "Dupont", "");
        AccountSettings account = AccountPanel();
        account.gameObject.SetActive(true);
        Type(account.Nom, "");
        Type(account.Ville, "Lyon");
        account.Validate();
        Assert.Equal("Dupont", p.UserInformations.LastName);
        Assert.Equal(string.Empty, Saved(p).UserInformations.City);

        Type(account.Nom, "Dupont");
        account.Validate();
        Assert.Equal("Lyon", Saved(p).UserInformations.City);

        string file = FileOf(p);
        // A slash in the name goes into the file path. Validate is expected to throw an
        // IOException, and the previous file must still hold Lyon.
        Type(account.Nom, "Du/pont");
        Assert.ThrowsAny<IOException>(account.Validate);
        Assert.Equal("Lyon", ((Practionner)CommunicationManager.ImportClass(file, typeof(Practionner))).UserInformations.City);
    }

    // ---- admin panel ----

    [Fact]
    public void AdminPanelListsCreatesAccountsAndItsPolicyIsReadBackAtTheNextStart()
    {
        // Jean is the first account and therefore admin, so the panel opens with his row labelled
        // "First Last".
        NewAccount("Jean", "Dupont", "");
        AdminPanel admin = AdminPanel();
        Assert.True(admin.gameObject.activeSelf);
        Assert.Equal("Jean Dupont", Row(admin, GP.CurrentPractionner).labelName.text);

        admin.NewAccount();
        Type(admin.editPractitionnerPopup.inputFieldFirstName, "Marie");
        Type(admin.editPractitionnerPopup.inputFieldLastName, "Curie");
        Type(admin.editPractitionnerPopup.inputFieldPassword, "pw");
        Type(admin.editPractitionnerPopup.inputFieldConfirmation, "pw");
        // An account created from the popup is Standard and adds a second row to content.
        Click(admin.editPractitionnerPopup.validateButton);
        Practionner marie = GP.PractionnerManager.Practionners.Single(x => x.UserInformations.LastName == "Curie");
        Assert.Equal(Encode("pw"), Saved(marie).Password);
        Assert.Equal(Practionner.Rule.Standard, marie.rule);
        Assert.Equal(2, admin.content.childCount);

        // The three policy toggles are clicked through the engine, and value 1 selects Strong. All
        // four settings must be read back after the restart.
        Engine.Click(admin.toggleLockCreation.gameObject);
        Engine.Click(admin.toggleAccountLockout.gameObject);
        Engine.Click(admin.toggleAutoLogout.gameObject);
        admin.passwordStrength.value = 1;
        Start();
        GPManagerSettings s = GP.GlobalSettings;
        Assert.Equal((true, true, true, GPManagerSettings.Strength.Strong), (s.blockUserCreation, s.accountLockout, s.automaticLogout, s.passwordStrength));
        Assert.Equal(2, GP.PractionnerManager.Practionners.Count);
    }

    [Theory]
    [InlineData(false, false, true)]
    [InlineData(true, true, true)]
    [InlineData(true, false, false)]
    public void AdminPanelShowsForAnAdminOrWhileNoAdminExists(bool adminExists, bool loggedAsAdmin, bool shown)
    {
        // These accounts exist only in memory. The panel shows when no admin exists, or when the
        // current account is the admin, and stays hidden when an admin exists but the current
        // account is Standard.
        Practionner admin = new Practionner { rule = adminExists ? Practionner.Rule.Admin : Practionner.Rule.Standard };
        Practionner other = new Practionner();
        GP.PractionnerManager.Practionners.AddRange(new[] { admin, other });
        GP.CurrentPractionner = loggedAsAdmin ? admin : other;
        Assert.Equal(shown, AdminPanel().gameObject.activeSelf);
    }

    [Fact]
    public void AdminPanelEditsANameAndAPassword()
    {
        Practionner jean = NewAccount("Jean", "Dupont", "");
        Practionner marie = NewAccount("Marie", "Curie", "old");
        // Marie became current when she was created, so Jean is set back as current before the
        // panel is built.
        GP.CurrentPractionner = jean;
        string oldFile = FileOf(marie);
        AdminPanel admin = AdminPanel();

        // Edit fills the popup with Marie's names. The password fields stay hidden until
        // EditPassword is clicked.
        Click(Row(admin, marie).transform.Find("Buttons/Edit").GetComponent<Button>());
        EditPractitionnerPopup popup = admin.editPractitionnerPopup;
        Assert.Equal("Curie", popup.inputFieldLastName.text);
        Assert.False(popup.inputFieldPassword.gameObject.activeSelf);
        Click(popup.EditPassword);
        Type(popup.inputFieldLastName, "Sklodowska");
        Type(popup.inputFieldPassword, "new");
        Type(popup.inputFieldConfirmation, "new");
        Click(popup.validateButton);

        // The rename removes the old file and relabels the row as "Marie Sklodowska".
        Assert.False(File.Exists(oldFile));
        Assert.Equal(Encode("new"), Saved(marie).Password);
        Assert.Equal("Marie Sklodowska", Row(admin, marie).labelName.text);
    }

    [Theory]
    [InlineData(GPManagerSettings.Strength.Strong, "abcdef1!", "abcdef1!", true)]
    [InlineData(GPManagerSettings.Strength.Strong, "abcdefgh", "abcdefgh", false)]
    [InlineData(GPManagerSettings.Strength.Standard, "a", "b", false)]
    [InlineData(GPManagerSettings.Strength.Standard, "a", "a", true)]
    public void AdminPopupValidatesUnderThePasswordStrength(GPManagerSettings.Strength strength, string password, string confirmation, bool valid)
    {
        // "abcdefgh" has neither a digit nor a symbol, so it fails under Strong. Under Standard
        // only the confirmation matters.
        NewAccount("Jean", "Dupont", "");
        GP.GlobalSettings.passwordStrength = strength;
        AdminPanel admin = AdminPanel();
        admin.NewAccount();
        Type(admin.editPractitionnerPopup.inputFieldFirstName, "Marie");
        Type(admin.editPractitionnerPopup.inputFieldLastName, "Curie");
        Type(admin.editPractitionnerPopup.inputFieldPassword, password);
        Type(admin.editPractitionnerPopup.inputFieldConfirmation, confirmation);
        Engine.RunFrame();
        // After one frame the validate button is usable only for a valid entry. Pressing it
        // directly anyway must still refuse the invalid ones.
        Assert.Equal(valid, admin.editPractitionnerPopup.validateButton.interactable);
        admin.editPractitionnerPopup.OnValidatePressed();
        Assert.Equal(valid ? 2 : 1, GP.PractionnerManager.Practionners.Count);
    }

    [Fact]
    public void AdminPanelRemovesAnAccountAndPassesItsPatients()
    {
        // Marie owns one patient through AllPatients before Jean is created and made admin.
        Practionner marie = NewAccount("Marie", "Curie", "");
        Patient patient = new Patient();
        patient.UserInformations.FirstName = "Paul";
        patient.UserInformations.LastName = "Durand";
        GP.PatientManager.Patients.Add(patient);
        marie.AllPatients.Add(patient.Id);
        Practionner jean = NewAccount("Jean", "Dupont", "");
        jean.rule = Practionner.Rule.Admin;
        AdminPanel admin = AdminPanel();
        // Jean's own row, where he is both current and admin, must have its Remove button
        // disabled.
        Assert.False(Row(admin, jean).transform.Find("Buttons/Remove").GetComponent<Button>().interactable);

        Click(Row(admin, marie).transform.Find("Buttons/Remove").GetComponent<Button>());

        // Removing Marie deletes her file and her row. Her patient passes to Jean, both in his
        // saved AllPatients and in the patient file's PractionnerIDAttached.
        Assert.False(File.Exists(FileOf(marie)));
        Assert.Equal(new[] { jean }, GP.PractionnerManager.Practionners);
        Assert.Equal(1, admin.content.childCount);
        Assert.Equal(new[] { patient.Id }, Saved(jean).AllPatients);
        Patient saved = (Patient)CommunicationManager.ImportClass(Data + "/Patients/Paul.Durand;" + patient.Id + ".json", typeof(Patient));
        Assert.Equal(jean.Id, saved.PractionnerIDAttached);
    }

    [Fact]
    public void AdminRowsPromoteDemoteAndUnlock()
    {
        Practionner jean = NewAccount("Jean", "Dupont", "");
        Practionner marie = NewAccount("Marie", "Curie", "");
        // Four failures and a lock date make Marie locked, so her row must offer Unlock.
        marie.passwordAttemps = 4;
        marie.lockedAtDate = DateTime.Now.ToString();
        GP.CurrentPractionner = jean;
        AdminPanel admin = AdminPanel();
        PractitionnerAdminListElement row = Row(admin, marie);
        // A Standard account shows only Promote, at index 0.
        Assert.True(row.RuleSwitchButton[0].gameObject.activeSelf);
        Assert.False(row.RuleSwitchButton[1].gameObject.activeSelf);

        Click(row.RuleSwitchButton[0]);
        Assert.Equal(Practionner.Rule.Admin, Saved(marie).rule);
        // The list is reloaded and one frame run, and the row is then fetched again before Demote
        // is checked on it.
        admin.LoadPractitionnerList();
        Engine.RunFrame();
        row = Row(admin, marie);
        Assert.True(row.RuleSwitchButton[1].gameObject.activeSelf);
        Click(row.RuleSwitchButton[1]);
        Assert.Equal(Practionner.Rule.Standard, Saved(marie).rule);

        Assert.True(row.UnlockButton.gameObject.activeSelf);
        // Unlock clears the saved counter and lock date, and the row found afterwards hides the
        // Unlock button.
        Click(row.UnlockButton);
        Assert.Equal((0, string.Empty), (Saved(marie).passwordAttemps, Saved(marie).lockedAtDate));
        Assert.False(Row(admin, marie).UnlockButton.gameObject.activeSelf);
    }

    // ---- log-in screen start ----

    static string UpdaterLog => AppDomain.CurrentDomain.BaseDirectory + "/Updater/Updater.log";
    /// <summary>
    /// Updater.log sits next to the test binaries and can be written from other tests. Only lines
    /// ending with this test's own folder are counted.
    /// </summary>
    int UpdaterStarts => File.Exists(UpdaterLog) ? File.ReadAllLines(UpdaterLog).Count(x => x.EndsWith("started in " + _dir)) : 0;

    [Fact]
    public void LogInScreenStartRemovesOldLogsAndStartsTheUpdater()
    {
        // Two logs are dated 31 and 29 days back, by both creation and write time. Only the
        // 31-day-old one may be removed.
        Directory.CreateDirectory(Data + "/Logs");
        foreach (int days in new[] { 31, 29 })
        {
            File.WriteAllText(Data + "/Logs/" + days + ".txt", string.Empty);
            File.SetCreationTime(Data + "/Logs/" + days + ".txt", DateTime.Now.AddDays(-days));
            File.SetLastWriteTime(Data + "/Logs/" + days + ".txt", DateTime.Now.AddDays(-days));
        }
        // Without updater.lock, the updater is expected to start.
        File.Delete("updater.lock");

        Start();
        // Polls for at most 100 × 50 ms, that is 5 seconds, while the wait-for-update panel is
        // still shown.
        for (int i = 0; i < 100 && Login.panel_waitForUpdate.activeSelf; i++)
        {
            Thread.Sleep(50);
            Engine.RunFrame();
        }

        Assert.False(Login.panel_waitForUpdate.activeSelf);
        Assert.Equal(1, UpdaterStarts);
        Assert.False(File.Exists(Data + "/Logs/31.txt"));
        Assert.True(File.Exists(Data + "/Logs/29.txt"));
    }

    [Theory]
    [InlineData("01/01/2000", 1)]
    [InlineData("01/01/2999 00:00:00", 0)]
    [InlineData("", 1)]
    [InlineData("not a date", 1)]
    public void TheUpdaterStartsOnceTheDateInUpdaterLockIsReached(string lockDate, int starts)
    {
        // A past date starts the updater once and a future date does not. An empty or unreadable
        // date also starts it once.
        File.WriteAllText("updater.lock", lockDate);
        Start();
        for (int i = 0; i < 100 && Login.panel_waitForUpdate.activeSelf; i++)
        {
            Thread.Sleep(50);
            Engine.RunFrame();
        }
        Assert.Equal(starts, UpdaterStarts);
    }
}
