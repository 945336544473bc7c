/*
 * Exercises the chart program's patient, doctor, session, pathology and speciality workflows end
 * to end with xUnit. Each test gets its own GPData folder under the temp directory and writes JSON
 * files the way the program writes them. It then loads the example scene through Engine and adds
 * the panels the job needs. It presses their buttons through inspector-style listeners and checks
 * both the files on disk and the managers' in-memory state. The constructor points the working
 * directory and the GPData.path file at that folder. Dispose undoes this, so no files carry over
 * between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Program;

/// <summary>
/// Patients, doctors, their sessions and the pathology and speciality lists, on the example's scene
/// root plus the panels each job uses, in a data folder of the test's own.
/// </summary>
public class PatientTests : IDisposable
{
    /// <summary>
    /// Module ids used as sessions' SelectedModuleID; the filter test looks each up by Id in
    /// GP.ModuleManager.Modules and expects the hovered HemiNeg filter to be labelled "HemiNeg".
    /// </summary>
    const string VVS = "cf41ba6a9d884f178aac5324a297e86d", HemiNeg = "faae1fff76a943dfb2d828a2b997a361";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder named by a new
    /// Guid.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Kept so Dispose can put back the working directory that the constructor changes.
    /// </summary>
    readonly string _cwd = Environment.CurrentDirectory;
    string Data => _dir + "/GPData";
    /// <summary>
    /// GP and IM read the singleton on every access, so they always reach the scene loaded by the
    /// latest Scene call.
    /// </summary>
    static GPManager GP => InterfaceManager.singleton.sceneScript.GPManager;
    static InterfaceManager IM => InterfaceManager.singleton;

    public PatientTests()
    {
        // Every data subfolder is created up front, so the program and the helpers can list or
        // write any folder even when a test leaves it empty.
        foreach (string folder in new[] { "Practionners", "Patients", "Doctors", "Sessions", "Pathologies", "Specialities" })
            Directory.CreateDirectory(Data + "/" + folder);
        // The directory change comes first so that the relative GPData.path file lands inside the
        // test folder, holding the absolute Data path.
        Directory.SetCurrentDirectory(_dir);
        File.WriteAllText("GPData.path", Data);
        Engine.Reset();
        LogManager.logFile = null;
    }

    public void Dispose()
    {
        // The working directory is moved back before the recursive delete, because until then the
        // folder being deleted is the current directory.
        Engine.Reset();
        Directory.SetCurrentDirectory(_cwd);
        Directory.Delete(_dir, true);
    }

    // ---- data written as the program writes it ----

    string Write(string folder, UserInformations u, string id, object o)
    {
        // Files are named First.Last;Id.json; for example, first name A and last name B give
        // "A.B;<id>.json". Read and the file-name assertions rely on the id sitting just before
        // ".json".
        string path = Data + "/" + folder + "/" + u.FirstName + "." + u.LastName + ";" + id + ".json";
        CommunicationManager.ExportClass(path, o, true);
        return path;
    }

    Practionner Practitioner(string last, string first)
    {
        // Each helper sets only the names and writes the object straight away, so later changes to
        // it need another Write to reach the disk.
        Practionner p = new Practionner();
        p.UserInformations.LastName = last;
        p.UserInformations.FirstName = first;
        Write("Practionners", p.UserInformations, p.Id, p);
        return p;
    }

    Patient NewPatient(string last, string first, Doctor doctor = null, params string[] modules)
    {
        Patient p = new Patient();
        p.UserInformations.LastName = last;
        p.UserInformations.FirstName = first;
        // End minutes go up by one per module, in argument order; two modules give minutes 0 and
        // 1, so later sessions end later. The row-order checks below depend on this.
        int minutes = 0;
        foreach (string module in modules)
        {
            // The session's Comment is set to its module id, and each session file is named by the
            // session id alone.
            Session s = new Session { PatientID = p.Id, SelectedModuleID = module, EndDate = new DateTime(2024, 5, 2, 10, minutes++, 0), Comment = module };
            CommunicationManager.ExportClass(Data + "/Sessions/" + s.Id + ".json", s, true);
            // SessionsID keeps the order in which the modules were passed, which the tests later
            // compare against the order of the rows.
            p.SessionsID.Add(s.Id);
        }
        if (doctor != null)
        {
            // The link is written on both sides. The patient points at the doctor and the doctor
            // lists the patient, and the doctor file is rewritten before the patient file is
            // written.
            p.DoctorIDAttached = doctor.Id;
            doctor.PatientsIDAssigned.Add(p.Id);
            Write("Doctors", doctor.UserInformations, doctor.Id, doctor);
        }
        Write("Patients", p.UserInformations, p.Id, p);
        return p;
    }

    Doctor NewDoctor(string last, string first)
    {
        Doctor d = new Doctor();
        d.UserInformations.LastName = last;
        d.UserInformations.FirstName = first;
        Write("Doctors", d.UserInformations, d.Id, d);
        return d;
    }

    T Read<T>(string folder, string id) where T : class
    {
        // Matches any file ending in the id, so it reads both the name-prefixed files and the bare
        // <id>.json files. Single throws when none or more than one match, which makes every read
        // also an existence check.
        return (T)CommunicationManager.ImportClass(Directory.GetFiles(Data + "/" + folder, "*" + id + ".json").Single(), typeof(T));
    }

    /// <summary>
    /// Only the file names are returned, so tests can compare them against the expected
    /// First.Last;Id.json form.
    /// </summary>
    string[] Files(string folder) => Directory.GetFiles(Data + "/" + folder).Select(Path.GetFileName).ToArray();

    // ---- the scene: the example's root plus the panels the job uses ----

    void Scene(Action<Transform> panels = null)
    {
        Engine.LoadScene("Main", () =>
        {
            // The callback runs when Engine loads "Main". It builds the example scene first, then
            // adds what the tests need on top of it, and only then the job's panels.
            Program.BuildScene();
            Transform root = GameObject.Find("Scene").transform;
            // The session prefab gets a Toggle and a child Text because the session tests expect
            // every shown row to carry a Toggle and its label in a child Text. It is left inactive
            // as a template.
            GameObject prefab = Child(root, "prefab_session");
            prefab.AddComponent<Toggle>();
            prefab.AddComponent<SessionDebug>();
            Add<Text>(prefab.transform, "Text");
            prefab.SetActive(false);
            // The scene script gets this prefab before any panel is added, so session rows can be
            // built from the first frame.
            root.GetComponentInChildren<SceneScript>().prefab_session = prefab;
            // The top patient search bar only gets its suggestion container and template here. Its
            // input field comes from the example scene.
            Suggestions(GameObject.Find("InputField_PatientSearching").GetComponent<InputFieldDropdown>());
            Dropdown dateFormat = GameObject.Find("DateFormatDropdown").GetComponent<Dropdown>();
            // Option 0 is day-first and 1 is month-first; tests pick a format through
            // IM.dateFormatDropdown.value.
            dateFormat.AddOptions(new List<string> { "DD/MM/YYYY", "MM/DD/YYYY" });
            panels?.Invoke(root);
        });
        // One frame runs before returning, so every test starts on a scene that has already been
        // updated once.
        Engine.RunFrame();
    }

    static GameObject Child(Transform parent, string name, bool rect = false)
    {
        // rect gives the object a RectTransform at creation; MultipleDropdown's container is cast
        // to RectTransform, and that cast needs it.
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    static InputFieldDropdown Search(Transform parent, string name)
    {
        InputFieldDropdown s = Add<InputFieldDropdown>(parent, name);
        // The InputField sits on the search object itself, so typing into inputField and reading
        // options both go through the same GameObject.
        s.inputField = s.gameObject.AddComponent<InputField>();
        return Suggestions(s);
    }

    /// <summary>
    /// The suggestion rows' container and template.
    /// </summary>
    static InputFieldDropdown Suggestions(InputFieldDropdown s)
    {
        // The template is the first child of content, ahead of the suggestion rows. Texts counts
        // only the active children, and the clicks on suggestions index past this template.
        s.content = Child(s.transform, "Content").transform;
        s.template = Add<Button>(s.content, "Template");
        Add<Text>(s.template.transform, "Text");
        return s;
    }

    /// <summary>
    /// The panel T with a widget made for each of its public UI fields, named after the field.
    /// </summary>
    static T Panel<T>(Transform root, bool active = true) where T : Component => (T)Panel(root, typeof(T), active);

    static Component Panel(Transform root, Type type, bool active = true)
    {
        // The panel object is named after its type, so each panel type can be added only once per
        // scene without name clashes in lookups by name.
        Component panel = Child(root, type.Name).AddComponent(type);
        Transform t = panel.transform;
        // Walks the panel type's public fields. Fields of any type not handled below are left as
        // they are.
        foreach (FieldInfo f in type.GetFields())
        {
            object v = null;
            if (f.FieldType == typeof(InputField)) v = Add<InputField>(t, f.Name);
            else if (f.FieldType == typeof(InputFieldDropdown)) v = Search(t, f.Name);
            else if (f.FieldType == typeof(Button)) v = Add<Button>(t, f.Name);
            else if (f.FieldType == typeof(GameObject)) v = Child(t, f.Name);
            else if (f.FieldType == typeof(Dropdown))
            {
                Dropdown d = Add<Dropdown>(t, f.Name);
                // The options are the Gender names, which the patient tests select with
                // (int)Gender values.
                d.AddOptions(Enum.GetNames(typeof(Gender)).ToList());
                v = d;
            }
            else if (f.FieldType == typeof(DateInputField))
            {
                DateInputField d = Add<DateInputField>(t, f.Name);
                // The three boxes, named "0", "1" and "2", hold the date parts in the order of the
                // chosen date format; SetText and GetText join them with slashes.
                d.inputs = new[] { Add<InputField>(d.transform, "0"), Add<InputField>(d.transform, "1"), Add<InputField>(d.transform, "2") };
                v = d;
            }
            else if (f.FieldType == typeof(MultipleDropdown))
            {
                MultipleDropdown m = Add<MultipleDropdown>(t, f.Name);
                // The item template has a Toggle and three Text children and is left inactive, and
                // the test reads the selected entries back through GetValues.
                m.content = Child(m.transform, "Content", true);
                m.container = (RectTransform)Child(m.transform, "Container", true).transform;
                m.prefab_item = Child(m.transform, "Item");
                m.prefab_item.AddComponent<Toggle>();
                for (int i = 0; i < 3; i++) Add<Text>(m.prefab_item.transform, "Child" + i);
                m.prefab_item.SetActive(false);
                v = m;
            }
            if (v != null) f.SetValue(panel, v);
        }
        // The panel is activated or hidden only after every field is set; panels built hidden are
        // shown later with SetActive(true).
        panel.gameObject.SetActive(active);
        return panel;
    }

    /// <summary>
    /// A click on a button whose inspector listener calls method on target, then a frame.
    /// </summary>
    static void Press(UnityEngine.Object target, string method, object argument = null)
    {
        // A new button named after the method is added under IM for each press, and its persistent
        // listener passes the optional argument to the method. This makes the call go through the
        // same path as a serialized onClick.
        Button b = Add<Button>(IM.transform, method);
        b.onClick.AddPersistentListener(target, method, argument);
        Engine.Click(b.gameObject);
        Engine.RunFrame();
    }

    /// <summary>
    /// Typing goes through Engine rather than setting text, so value-changed listeners fire. The
    /// search test depends on this when it selects a patient by typing.
    /// </summary>
    static void Type(InputField field, string text) => Engine.Type(field.gameObject, text);

    static void Fill(Component panel, params string[] fieldsAndTexts)
    {
        // Arguments come in pairs of a field name and the text to type. A field holding an
        // InputFieldDropdown is typed into through its inputField.
        for (int i = 0; i < fieldsAndTexts.Length; i += 2)
        {
            object w = panel.GetType().GetField(fieldsAndTexts[i]).GetValue(panel);
            Type(w as InputField ?? ((InputFieldDropdown)w).inputField, fieldsAndTexts[i + 1]);
        }
    }

    static void RunUntil(Func<bool> done)
    {
        // Polls for up to 300 frames with a 10 ms pause after each, so a little over three
        // seconds, then asserts the condition. It is used where rows appear only after several
        // frames.
        for (int i = 0; i < 300 && !done(); i++)
        {
            Engine.RunFrame();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Any folder other than "Pathologies" reads the specialities list.
    /// </summary>
    static string[] Values(string folder) => folder == "Pathologies" ? GP.pathologies.Select(x => x.value).ToArray() : GP.specialities.Select(x => x.value).ToArray();

    string Stored(string folder, string id)
    {
        // Pathology and speciality files are named by their id alone. Both types expose a public
        // value field, which is read by reflection so one helper serves both.
        object o = CommunicationManager.ImportClass(Data + "/" + folder + "/" + id + ".json", folder == "Pathologies" ? typeof(APathologie) : typeof(ASpeciality));
        return (string)o.GetType().GetField("value").GetValue(o);
    }

    /// <summary>
    /// The texts of the shown rows under content.
    /// </summary>
    static string[] Texts(Transform content) => content.Cast<Transform>().Where(x => x.gameObject.activeSelf).Select(x => x.GetComponentInChildren<Text>().text).ToArray();

    /// <summary>
    /// The active children of content_sessions. Each row is named after its session id, which the
    /// session tests compare against SessionsID.
    /// </summary>
    static Transform[] Rows => IM.content_sessions.transform.Cast<Transform>().Where(x => x.gameObject.activeSelf).ToArray();

    /// <summary>
    /// The patient form, with Martin (written by the caller) logged in.
    /// </summary>
    AddPatient PatientForm()
    {
        AddPatient panel = null;
        Scene(root => panel = Panel<AddPatient>(root));
        // The practitioner is looked up after the scene loads, so the caller must write it before
        // calling, or Find leaves CurrentPractionner null.
        GP.CurrentPractionner = GP.PractionnerManager.Practionners.Find(x => x.UserInformations.LastName == "Martin");
        return panel;
    }

    Component ListPanel(Type type, out InputField added, out InputFieldDropdown search, out InputField newName)
    {
        Component panel = null;
        Scene(root => panel = Panel(root, type));
        // The first three public fields are taken as the add box, the search bar and the rename
        // box, in that order, for both list panel types.
        FieldInfo[] fields = type.GetFields();
        added = (InputField)fields[0].GetValue(panel);
        search = (InputFieldDropdown)fields[1].GetValue(panel);
        newName = (InputField)fields[2].GetValue(panel);
        return panel;
    }

    // ---- one test per job ----

    [Fact]
    public void AddPatientWritesThePatientAndLinksPractitionerColleagueDoctorAndPathology()
    {
        Practionner me = Practitioner("Martin", "Anne");
        Practionner colleague = Practitioner("Petit", "Luc");
        Doctor doctor = NewDoctor("Bernard", "Jean");
        AddPatient panel = PatientForm();
        // With format 1 the first date box is the month, so the 4 and 3 typed into the boxes below
        // become month 4, day 3.
        IM.dateFormatDropdown.value = 1;
        Press(panel, "ResetPanel");

        // The doctor is typed in lower case and still matched. The pathology text is new, so the
        // add creates a Pathologies file for it.
        Fill(panel, "inputField_LastName", "Durand", "inputField_FirstName", "Paul", "inputField_cp", "75001", "doctorSearchBar", "bernard", "pathologieSearch", "Vertiges");
        panel.inputField_BirthDate.inputs[0].text = "4";
        panel.inputField_BirthDate.inputs[1].text = "3";
        panel.inputField_BirthDate.inputs[2].text = "1990";
        panel.dropdown_gender.value = (int)Gender.MAN;
        // The shared-with list leaves out the logged-in practitioner, so only the single other
        // practitioner is offered.
        Assert.Equal(new[] { "Petit Luc" }, panel.dropdown_mc_sharedWith.options);
        Press(panel, "AddNewPatient");

        Patient p = GP.CurrentPatient;
        // A successful add hides the form and makes the new patient current.
        Assert.False(panel.gameObject.activeSelf);
        Patient saved = Read<Patient>("Patients", p.Id);
        Assert.Equal("Paul.Durand;" + p.Id + ".json", Files("Patients").Single());
        Assert.Equal(new DateTime(1990, 4, 3), saved.BirthDate);
        Assert.Equal(Gender.MAN, saved.Gender);
        // The zip code is stored as a number parsed from the typed text.
        Assert.Equal(75001, saved.UserInformations.ZipCode);
        Assert.Equal(doctor.Id, saved.DoctorIDAttached);
        Assert.Equal(me.Id, saved.PractionnerIDAttached);
        Assert.Equal("Vertiges", Read<APathologie>("Pathologies", saved.Pathology).value);
        Assert.Contains(p.Id, Read<Doctor>("Doctors", doctor.Id).PatientsIDAssigned);
        Practionner mine = Read<Practionner>("Practionners", me.Id);
        Assert.Contains(p.Id, mine.AllPatients);
        // SharedPatients is keyed by the colleague's id and lists the patients shared with them.
        Assert.Contains(p.Id, mine.SharedPatients[colleague.Id]);
        // The top search bar now offers the new patient as "Last First".
        Assert.Contains("Durand Paul", IM.patientSearchBar.options);
    }

    [Fact]
    public void EditPatientReplacesItsFileAndRemoveDeletesItEverywhere()
    {
        Practionner me = Practitioner("Martin", "Anne");
        Practitioner("Petit", "Luc");
        Practionner colleague = Practitioner("Roux", "Zoe");
        Doctor doctor = NewDoctor("Bernard", "Jean"), other = NewDoctor("Moreau", "Eva");
        Patient patient = NewPatient("Durand", "Paul", doctor, VVS);
        // The birth date is set after NewPatient has written the file, so the patient is written
        // again to store it.
        patient.BirthDate = new DateTime(1990, 4, 3);
        Write("Patients", patient.UserInformations, patient.Id, patient);
        me.SharedPatients[colleague.Id] = new List<string> { patient.Id };
        Write("Practionners", me.UserInformations, me.Id, me);
        EditPatient panel = null;
        // The panel is built hidden, and the current practitioner and patient are set before it is
        // shown. Two frames then let it fill itself from the current patient.
        Scene(root => panel = Panel<EditPatient>(root, false));
        GP.CurrentPractionner = GP.PractionnerManager.Practionners.Find(x => x.Id == me.Id);
        GP.CurrentPatient = GP.PatientManager.Patients.Single();
        panel.gameObject.SetActive(true);
        Engine.RunFrames(2);

        Assert.Equal("Durand", panel.inputField_LastName.text);
        // With the default format 0, the date boxes show day, month and year in that order.
        Assert.Equal("03/04/1990", panel.inputField_BirthDate.GetText());
        Assert.Equal("Bernard Jean", panel.doctorSearchBar.inputField.text);
        // Index 1 is the colleague the patient is shared with: the second of the two practitioners
        // offered, since the logged-in one is left out.
        Assert.Equal(new[] { 1 }, panel.dropdown_mc_sharedWith.GetValues());
        Fill(panel, "inputField_LastName", "Durant", "inputField_city", "Lyon", "inputField_cp", "75001", "pathologieSearch", "Vertiges");
        Press(panel, "ValidateEditPatient");

        // A last-name change renames the patient's file instead of adding a second one, which is
        // why Single is used here.
        Assert.Equal("Paul.Durant;" + patient.Id + ".json", Files("Patients").Single());
        Patient saved = Read<Patient>("Patients", patient.Id);
        Assert.Equal("Lyon", saved.UserInformations.City);
        Assert.Equal(new DateTime(1990, 4, 3), saved.BirthDate);
        Assert.Equal(doctor.Id, saved.DoctorIDAttached);
        Assert.Equal(new[] { colleague.Id }, Read<Practionner>("Practionners", me.Id).SharedPatients.Where(x => x.Value.Contains(patient.Id)).Select(x => x.Key));
        Assert.Equal(new[] { patient.Id }, Read<Doctor>("Doctors", doctor.Id).PatientsIDAssigned);

        // Validation closes the panel, so it is reopened before each further action.
        panel.gameObject.SetActive(true);
        // Changing the doctor moves the patient id from the old doctor's list to the new doctor's
        // list.
        Fill(panel, "doctorSearchBar", "Moreau");
        Press(panel, "ValidateEditPatient");
        Assert.Empty(Read<Doctor>("Doctors", doctor.Id).PatientsIDAssigned);
        Assert.Equal(new[] { patient.Id }, Read<Doctor>("Doctors", other.Id).PatientsIDAssigned);

        panel.gameObject.SetActive(true);
        // Removal deletes the file and the manager entry, clears the current patient and unlinks
        // the doctor. The patient's one session file is kept.
        Press(panel, "RemoveCurrent");
        Assert.Empty(Files("Patients"));
        Assert.Empty(GP.PatientManager.Patients);
        Assert.Null(GP.CurrentPatient);
        Assert.Empty(Read<Doctor>("Doctors", other.Id).PatientsIDAssigned);
        Assert.Single(Files("Sessions"));

        // This patient has no birth date, zip code, pathology or doctor, so the fields show empty
        // text and three empty date boxes joined as "//".
        GP.CurrentPatient = NewPatient("Dupont", "Marie");
        panel.gameObject.SetActive(true);
        Assert.Equal(new[] { "", "//", "", "" }, new[] { panel.inputField_cp.text, panel.inputField_BirthDate.GetText(), panel.pathologieSearch.inputField.text, panel.doctorSearchBar.inputField.text });
        // A slash in the name makes the file path unusable; the IOException comes out through
        // Press, and the existing file keeps its old name.
        Fill(panel, "inputField_LastName", "Du/pont");
        Assert.ThrowsAny<IOException>(() => Press(panel, "ValidateEditPatient"));
        Assert.Equal("Marie.Dupont;" + GP.CurrentPatient.Id + ".json", Files("Patients").Single());
    }

    [Fact]
    public void DoctorsAreAddedSuggestedEditedAndRemoved()
    {
        AddDoctor add = null;
        EditDoctor edit = null;
        DoctorEdition edition = null;
        Scene(root =>
        {
            add = Panel<AddDoctor>(root);
            edit = Panel<EditDoctor>(root, false);
            edition = Panel<DoctorEdition>(root);
        });
        Fill(add, "inputField_LastName", "Bernard", "inputField_FirstName", "Jean", "inputField_location", "1 rue Haute", "inputField_city", "Lyon", "inputField_cp", "69001", "inputField_mail", "jb@example.org", "inputField_phone", "0102", "inputField_specialiy", "ORL", "inputField_ADELI", "123");
        Press(add, "AddNewDoctor");

        // Adding a doctor with no patient form in the scene makes the new doctor current.
        Doctor d = GP.DoctorManager.Doctors.Single();
        Assert.Same(d, GP.CurrentDoctor);
        Doctor saved = Read<Doctor>("Doctors", d.Id);
        Assert.Equal(new[] { "Bernard", "Jean", "1 rue Haute", "Lyon", "jb@example.org", "0102", "123" }, new[] { saved.UserInformations.LastName, saved.UserInformations.FirstName, saved.UserInformations.Address, saved.UserInformations.City, saved.UserInformations.Mail, saved.UserInformations.PhoneNumber, saved.Adeli });
        Assert.Equal(69001, saved.UserInformations.ZipCode);
        // The doctor stores a speciality id, and the speciality text is kept in its own
        // Specialities file.
        Assert.Equal("ORL", Read<ASpeciality>("Specialities", saved.Specialty).value);

        // A partial lower-case name is enough to suggest the doctor and enable the edit button.
        Type(edition.doctorSearch.inputField, "ber");
        Engine.RunFrame();
        Assert.Equal(new[] { "Bernard Jean" }, edition.doctorSearch.options);
        Assert.True(edition.buttonEdit.interactable);
        Assert.Equal(new[] { "Bernard Jean" }, Texts(edition.doctorSearch.content));

        edit.gameObject.SetActive(true);
        // LoadDoctor receives the search input field and fills the form. The speciality box shows
        // the speciality's text, not its id.
        Press(edit, "LoadDoctor", edition.doctorSearch.inputField);
        Assert.Equal("1 rue Haute", edit.inputField_location.text);
        Assert.Equal("ORL", edit.inputField_specialiy.inputField.text);
        // A new speciality text is saved as a speciality of its own, and the renamed doctor's file
        // takes the new name.
        Fill(edit, "inputField_LastName", "Bertrand", "inputField_specialiy", "ORL pédiatrique");
        Press(edit, "ValidateEditDoctor");
        saved = Read<Doctor>("Doctors", d.Id);
        Assert.Equal("Jean.Bertrand;" + d.Id + ".json", Files("Doctors").Single());
        Assert.Equal("ORL pédiatrique", Read<ASpeciality>("Specialities", saved.Specialty).value);

        edit.gameObject.SetActive(true);
        // Removing the doctor deletes the file and the manager entry and disables the edit button
        // on the search panel.
        Press(edit, "RemoveCurrent");
        Assert.Empty(Files("Doctors"));
        Assert.Empty(GP.DoctorManager.Doctors);
        Assert.False(edition.buttonEdit.interactable);
    }

    [Fact]
    public void SearchingAPatientLoadsItsSessionsIntoRowsThatOpenASession()
    {
        Patient patient = NewPatient("Durand", "Paul", null, VVS, HemiNeg);
        NewPatient("Dupont", "Marie", null, VVS);
        Scene();
        // The test wires the search bar's value-changed event to SelectPatient, so typing alone
        // drives the selection.
        IM.patientSearchBar.inputField.onValueChanged.AddPersistentListener(IM, "SelectPatient", IM.patientSearchBar);

        Type(IM.patientSearchBar.inputField, "du");
        Engine.RunFrame();
        // Both patients match the typed prefix, and both are shown as "Last First".
        Assert.Equal(new[] { "Dupont Marie", "Durand Paul" }, Texts(IM.patientSearchBar.content));
        // Child 0 of content is the template, so index 2 is the second shown suggestion, the
        // patient built first in this test.
        Engine.Click(IM.patientSearchBar.content.GetChild(2).gameObject);
        Assert.Equal(patient.Id, GP.CurrentPatient.Id);
        RunUntil(() => Rows.Length == 2);

        // Rows are listed in the reverse order of SessionsID, so the last-added session comes
        // first.
        Assert.Equal(patient.SessionsID.AsEnumerable().Reverse(), Rows.Select(x => x.name));
        Assert.All(Rows, x => Assert.NotNull(x.GetComponent<Toggle>()));
        // The first row is the HemiNeg session, built second with minute 1. Its label is the
        // module name followed by its end date and time in day-first order.
        Assert.Equal("HemiNeg 02/05/2024 10:01", Rows[0].GetComponentInChildren<Text>().text);
        Assert.False(IM.panel_settings.activeSelf);
        // Rows[1] is the first-added session; clicking it makes it current, switches its Toggle
        // on, opens the settings panel and shows the patient's name.
        Engine.Click(Rows[1].gameObject);
        Engine.RunFrame();
        Assert.Equal(patient.SessionsID[0], GP.CurrentSession.Id);
        Assert.Same(Rows[1].gameObject, GP.CurrentSessionGO);
        Assert.True(Rows[1].GetComponent<Toggle>().isOn);
        Assert.True(IM.panel_settings.activeSelf);
        Assert.Equal("Durand Paul", IM.patientName.text);

        // Typing another patient's name drops the current session and hides the settings panel
        // again.
        Type(IM.patientSearchBar.inputField, "Dupont");
        Engine.RunFrame();
        Assert.Null(GP.CurrentSession);
        Assert.False(IM.panel_settings.activeSelf);
    }

    [Fact]
    public void ThePatientListOfTheSideMenuShowsEveryPatientAndSelectsTheClickedOne()
    {
        Patient durand = NewPatient("Durand", "Paul", null, VVS);
        NewPatient("Dupont", "Marie");
        LeftMiniPanel menu = null;
        Scene(root =>
        {
            menu = Child(root, "LeftMiniPanel", true).AddComponent<LeftMiniPanel>();
            // The menu button needs an Image and a LeftButton whose "Selected" child is its
            // selection feedback.
            Button button = Child(menu.transform, "Button_Patients", true).AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
            button.gameObject.AddComponent<LeftButton>().isSelectedFeedBack = Child(button.transform, "Selected");
            menu.buttons = new[] { button };
            menu.panels = new[] { Child(root, "Panel_Patients") };
            menu.content = Child(menu.transform, "Content", true);
            // The patient row template sits under an inactive parent, so the template itself never
            // shows. Its Button calls OnClick through a persistent listener.
            GameObject prefabs = Child(root, "Prefabs");
            prefabs.SetActive(false);
            PatientElement row = Child(prefabs.transform, "prefab_patient").AddComponent<PatientElement>();
            row.button = row.gameObject.AddComponent<Button>();
            row.text = Add<Text>(row.transform, "Text");
            row.button.onClick.AddPersistentListener(row, "OnClick");
            menu.prefab_patient = row.gameObject;
        });
        // Only this menu is registered as a mini panel, so only this menu reacts to the patient
        // selection.
        IM.miniPanels = new[] { menu };

        // The list is toggled three times and is expected to be open afterwards, with both
        // patients listed.
        Press(menu, "TogglePatientList");
        Press(menu, "TogglePatientList");
        Press(menu, "TogglePatientList");
        Assert.Equal(new[] { "Dupont Marie", "Durand Paul" }, Texts(menu.content.transform));
        Engine.Click(menu.GetPatientsGO()[1]);
        Engine.RunFrame();

        Assert.Equal(durand.Id, GP.CurrentPatient.Id);
        Assert.True(menu.isSelected);
        Assert.True(menu.panels[0].activeSelf);
        // The selected patient's row is made non-interactable while the other row stays clickable.
        Assert.Equal(new[] { true, false }, menu.GetPatientsGO().Select(x => x.GetComponent<Button>().interactable));
        // The selected patient has one session, so exactly one row is expected once loading
        // settles.
        RunUntil(() => Rows.Length == 1);
    }

    [Theory]
    [InlineData(typeof(EditPathologiesList), "Pathologies")]
    [InlineData(typeof(EditSpecialitiesList), "Specialities")]
    public void ThePathologyAndSpecialityListsAddRenameAndRemove(Type panelType, string folder)
    {
        Component panel = ListPanel(panelType, out InputField added, out InputFieldDropdown search, out InputField newName);
        Type(added, "Vertiges");
        // The new entry is saved as <id>.json, and the id is taken from that file name for the
        // later checks.
        Press(panel, "Add");
        string id = Path.GetFileNameWithoutExtension(Files(folder).Single());
        Type(search.inputField, "Vertiges");
        Engine.RunFrame();
        Assert.Equal(new[] { "Vertiges" }, search.options);
        // Searching an existing entry shows the rename box.
        Assert.True(newName.gameObject.activeSelf);
        Type(newName, "Migraine");
        // Renaming rewrites the value in the same file, keeping its id.
        Press(panel, "Rename");
        Assert.Equal("Migraine", Stored(folder, id));

        // The data is reloaded from disk, so the list reflects only what was saved.
        IM.sceneScript.LoadGPData();
        Assert.Equal(new[] { "Migraine" }, Values(folder));
        Type(search.inputField, "Migraine");
        // The entry to remove is the one named in the search bar; its file and list value both go.
        Press(panel, "Remove");
        Assert.Empty(Files(folder));
        Assert.Empty(Values(folder));
    }

    // ---- the rules the jobs rest on ----

    [Theory]
    [InlineData("Durand", "")]
    [InlineData("", "Paul")]
    public void APatientNeedsBothNames(string last, string first)
    {
        Practitioner("Martin", "Anne");
        AddPatient panel = PatientForm();
        Fill(panel, "inputField_LastName", last, "inputField_FirstName", first);
        // With either name empty nothing is written or listed, and the form stays open.
        Press(panel, "AddNewPatient");
        Assert.Empty(Files("Patients"));
        Assert.Empty(GP.PatientManager.Patients);
        Assert.True(panel.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(0, "3/4/1990", "1990-04-03")]
    [InlineData(1, "4/3/1990", "1990-04-03")]
    [InlineData(0, "31/12/1990", "1990-12-31")]
    [InlineData(1, "31/12/1990", null)]
    [InlineData(0, "", null)]
    public void TheBirthDateIsReadInTheChosenDateFormat(int format, string boxes, string expected)
    {
        Practitioner("Martin", "Anne");
        AddPatient panel = PatientForm();
        // A frame after the format change lets the form pick up the new format before the boxes
        // are filled.
        IM.dateFormatDropdown.value = format;
        Engine.RunFrame();
        Fill(panel, "inputField_LastName", "Durand", "inputField_FirstName", "Paul");
        // SetText takes the slash-separated form that GetText returns and fills the three boxes
        // from it.
        panel.inputField_BirthDate.SetText(boxes);
        Press(panel, "AddNewPatient");
        // A first box of 31 read as a month is out of range, so no birth date is saved; empty
        // boxes also save none.
        Assert.Equal(expected == null ? (DateTime?)null : DateTime.Parse(expected), Read<Patient>("Patients", GP.CurrentPatient.Id).BirthDate);
    }

    [Theory]
    [InlineData("Bern", true)]
    [InlineData("jean b", true)]
    [InlineData("Dupont", false)]
    [InlineData("", false)]
    public void TheDoctorIsFoundByEitherNameOrderAndAKnownPathologyIsReused(string doctorText, bool found)
    {
        Practitioner("Martin", "Anne");
        Doctor doctor = NewDoctor("Bernard", "Jean");
        // A pathology already on disk under the same text should be reused rather than saved
        // again, which the single file checked below confirms.
        APathologie vertigo = new APathologie { value = "Vertiges" };
        CommunicationManager.ExportClass(Data + "/Pathologies/" + vertigo.Id + ".json", vertigo, true);
        AddPatient panel = PatientForm();
        // Either name order matches, and a prefix is enough. A text that matches no doctor, or an
        // empty one, attaches no doctor.
        Fill(panel, "inputField_LastName", "Durand", "inputField_FirstName", "Paul", "doctorSearchBar", doctorText, "pathologieSearch", "Vertiges");
        Press(panel, "AddNewPatient");
        Patient saved = Read<Patient>("Patients", GP.CurrentPatient.Id);
        // With no match, the stored doctor id is an empty string and the doctor's list does not
        // gain the patient.
        Assert.Equal(found ? doctor.Id : "", saved.DoctorIDAttached);
        Assert.Equal(found, Read<Doctor>("Doctors", doctor.Id).PatientsIDAssigned.Contains(saved.Id));
        Assert.Equal(vertigo.Id, saved.Pathology);
        Assert.Single(Files("Pathologies"));
    }

    [Fact]
    public void ANewDoctorIsHandedToThePatientFormOnceAndRemovingTheOpenPatientsDoctorDetachesHer()
    {
        Practitioner("Martin", "Anne");
        Patient patient = NewPatient("Durand", "Paul", NewDoctor("Bernard", "Jean"));
        AddDoctor add = null;
        EditDoctor edit = null;
        AddPatient form = null;
        Scene(root =>
        {
            add = Panel<AddDoctor>(root);
            edit = Panel<EditDoctor>(root, false);
            form = Panel<AddPatient>(root);
        });
        Fill(add, "inputField_LastName", "Moreau", "inputField_FirstName", "Eva");
        // With a patient form in the scene, the new doctor is written into that form's doctor
        // search as "Last First" and is not made current.
        Press(add, "AddNewDoctor");
        Assert.Equal("Moreau Eva", form.doctorSearchBar.inputField.text);
        Assert.Null(GP.CurrentDoctor);
        Engine.RunFrame();
        // The form's edit button shows only after one more frame.
        Assert.True(form.buttonEdit.activeSelf);

        GP.CurrentPatient = GP.PatientManager.Patients.Single();
        edit.gameObject.SetActive(true);
        // The edit panel resets from the doctor named in the form, here the doctor just added.
        // Removing that doctor leaves the open patient's own doctor attached.
        Press(edit, "ResetPanel");
        Press(edit, "RemoveCurrent");
        Assert.Equal(patient.DoctorIDAttached, Read<Patient>("Patients", patient.Id).DoctorIDAttached);

        // Naming the open patient's doctor in the form makes the edit panel load that doctor.
        Fill(form, "doctorSearchBar", "Bernard");
        edit.gameObject.SetActive(true);
        Press(edit, "ResetPanel");
        Assert.Equal("Jean", edit.inputField_FirstName.text);
        Press(edit, "RemoveCurrent");
        Assert.Empty(Files("Doctors"));
        // Removing the open patient's doctor sets the patient's stored doctor id to null, unlike
        // the empty string saved when no doctor is found.
        Assert.Null(Read<Patient>("Patients", patient.Id).DoctorIDAttached);
    }

    [Fact]
    public void OnlyTheListedSessionsOfTheSelectedPatientAreLoadedOnceAndShown()
    {
        Patient durand = NewPatient("Durand", "Paul", null, VVS, HemiNeg);
        Patient dupont = NewPatient("Dupont", "Marie", null, VVS);
        // This session belongs to the patient on disk but is not in the SessionsID list. The
        // "missing" id, for its part, has no file.
        Session unlisted = new Session { PatientID = durand.Id, SelectedModuleID = VVS };
        CommunicationManager.ExportClass(Data + "/Sessions/" + unlisted.Id + ".json", unlisted, true);
        durand.SessionsID.Add("missing");
        Write("Patients", durand.UserInformations, durand.Id, durand);
        Scene();

        // Each selection must show exactly the listed sessions that exist, including when a
        // patient is selected a second time.
        foreach (string name in new[] { "Durand", "Dupont", "Durand" })
        {
            Type(IM.patientSearchBar.inputField, name);
            Press(IM, "SelectPatient", IM.patientSearchBar);
            Patient p = name == "Durand" ? durand : dupont;
            RunUntil(() => Rows.Length == p.SessionsID.Count(x => x != "missing") && Rows.All(x => p.SessionsID.Contains(x.name)));
        }
        // Three sessions in total: the two listed sessions of one patient and the single session
        // of the other. Reselection loads nothing twice, and neither the unlisted session nor the
        // missing id is ever loaded.
        Assert.Equal(3, GP.SessionManager.Sessions.Count);
    }

    [Fact]
    public void FilteringByModuleListsOnlyItsSessionsAndNamesTheHoveredFilter()
    {
        Patient patient = NewPatient("Durand", "Paul", null, VVS, HemiNeg, VVS);
        Scene();
        ModuleFilter[] filters = new[] { VVS, HemiNeg }.Select(id =>
        {
            // Each filter is a Toggle named after its module id, with a ModuleFilter pointing at
            // the module of that id.
            ModuleFilter f = Add<Toggle>(IM.content_filters.transform, id).gameObject.AddComponent<ModuleFilter>();
            f.module = GP.ModuleManager.Modules.Find(x => x.Id == id);
            return f;
        }).ToArray();
        // The argument's object name, "Durand", serves as the search text for SelectPatient.
        Press(IM, "SelectPatient", Child(IM.transform, "Durand"));
        RunUntil(() => Rows.Length == 3);
        // The selected session is one of the two VVS sessions, which the filter below will hide.
        Engine.Click(Rows.First(x => x.name != patient.SessionsID[1]).gameObject);

        Engine.Click(filters[1].gameObject);
        Engine.PointerEnter(filters[1].gameObject);
        Engine.RunFrames(2);
        // Clicking a filter adds its module id to ModuleIDsFilter and leaves only that module's
        // session shown.
        Assert.Equal(new[] { HemiNeg }, GP.ModuleIDsFilter);
        Assert.Equal(new[] { patient.SessionsID[1] }, Rows.Select(x => x.name));
        Assert.Equal("HemiNeg", IM.text_filters.text);
        Engine.PointerExit(filters[1].gameObject);
        Engine.RunFrame();
        // Leaving the filter clears the label that hovering showed.
        Assert.Equal("", IM.text_filters.text);

        // A second click removes the module from the filter, and all three rows come back.
        Engine.Click(filters[1].gameObject);
        Engine.RunFrames(2);
        Assert.Empty(GP.ModuleIDsFilter);
        Assert.Equal(3, Rows.Length);
    }

    [Fact]
    public void RemovingTheCurrentSessionDeletesItsFileAndSelectsTheNextOne()
    {
        Practitioner("Martin", "Anne");
        Patient patient = NewPatient("Durand", "Paul", null, VVS, HemiNeg, VVS);
        Scene();
        // A logged-in practitioner is set before the session is removed.
        GP.CurrentPractionner = GP.PractionnerManager.Practionners.Single();
        Press(IM, "SelectPatient", Child(IM.transform, "Durand"));
        RunUntil(() => Rows.Length == 3);
        // Rows[1] is the middle session, since the rows run in reverse order.
        string removed = Rows[1].name;
        Engine.Click(Rows[1].gameObject);
        Press(IM, "RemoveCurrentSession");
        Engine.RunFrame();

        Assert.False(File.Exists(Data + "/Sessions/" + removed + ".json"));
        Assert.Equal(2, Files("Sessions").Length);
        Assert.DoesNotContain(removed, Read<Patient>("Patients", patient.Id).SessionsID);
        // The remaining rows keep the reverse order of the remaining session ids.
        Assert.Equal(new[] { Rows[0].name, Rows[1].name }, patient.SessionsID.Where(x => x != removed).Reverse());
        Assert.NotNull(GP.CurrentSession);
        Assert.NotEqual(removed, GP.CurrentSession.Id);
        // After the removal a remaining session becomes current, and its row's Toggle is on.
        Assert.True(IM.content_sessions.transform.Find(GP.CurrentSession.Id).GetComponent<Toggle>().isOn);
    }

    [Theory]
    [InlineData(typeof(EditPathologiesList), "Pathologies", "Migraine")]
    [InlineData(typeof(EditPathologiesList), "Pathologies", "")]
    [InlineData(typeof(EditSpecialitiesList), "Specialities", "ORL")]
    [InlineData(typeof(EditSpecialitiesList), "Specialities", "")]
    public void ANameTakenOrEmptyIsNotSaved(Type panelType, string folder, string taken)
    {
        Component panel = ListPanel(panelType, out InputField added, out InputFieldDropdown search, out InputField newName);
        // Adds "Vertiges", then the taken name, then "Vertiges" again. The repeat is refused, and
        // an empty name is refused as well, so the count is 1 or 2.
        foreach (string name in new[] { "Vertiges", taken, "Vertiges" })
        {
            Type(added, name);
            Press(panel, "Add");
        }
        Assert.Equal(taken == "" ? 1 : 2, Files(folder).Length);
        Type(search.inputField, "Vertiges");
        // Renaming to a name already in use, or to an empty one, is refused, so after a reload
        // "Vertiges" is still listed.
        Type(newName, taken);
        Press(panel, "Rename");
        IM.sceneScript.LoadGPData();
        Assert.Contains("Vertiges", Values(folder));
    }
}
