/*
 * Writes a small GPData folder into a fresh temporary directory through the program's own classes,
 * points ./GPData.path at it and starts the Main scene to check what SceneScript's GPManager and
 * the interface hold after the first frame. It then drops close.param and checks that the next
 * frame quits. The test changes the process-wide working directory, which is why the assembly
 * turns off test parallelization.
 */
using System;
using System.IO;
using System.Linq;
using Interface;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    /// <summary>
    /// The start as the example program does it: the data folder named in ./GPData.path, written
    /// through the program's classes, is loaded into SceneScript's GPManager (an unreadable file
    /// skipped), and close.param ends the program.
    /// </summary>
    [Fact]
    public void StartLoadsTheDataFolderAndQuitsOnCloseParam()
    {
        // A GUID in "N" form gives a unique directory name for each run, so leftovers from another
        // run can't be picked up; the finally block deletes it.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string data = dir + "/GPData";
        // The five subfolders are created up front, so each ExportClass call below writes into a
        // folder that already exists.
        foreach (string folder in new[] { "Practionners", "Patients", "Doctors", "Pathologies", "Specialities" })
            Directory.CreateDirectory(data + "/" + folder);
        Practionner practionner = new Practionner();
        practionner.UserInformations.LastName = "Martin";
        Patient patient = new Patient();
        patient.UserInformations.LastName = "Durand";
        patient.UserInformations.FirstName = "Paul";
        Doctor doctor = new Doctor();
        doctor.UserInformations.LastName = "Bernard";
        APathologie pathologie = new APathologie { value = "Vertiges" };
        ASpeciality speciality = new ASpeciality { value = "ORL" };
        // Practitioner and doctor files are named "." plus last name, ";" and Id, and patient
        // files "First.Last;Id", while pathologies and specialities are named by Id alone.
        CommunicationManager.ExportClass(data + "/Practionners/." + practionner.UserInformations.LastName + ";" + practionner.Id + ".json", practionner, true);
        CommunicationManager.ExportClass(data + "/Patients/Paul.Durand;" + patient.Id + ".json", patient, true);
        CommunicationManager.ExportClass(data + "/Doctors/.Bernard;" + doctor.Id + ".json", doctor, true);
        CommunicationManager.ExportClass(data + "/Pathologies/" + pathologie.Id + ".json", pathologie, true);
        CommunicationManager.ExportClass(data + "/Specialities/" + speciality.Id + ".json", speciality, true);
        CommunicationManager.ExportClass(data + "/Settings.json", new GPManagerSettings { language = "English" }, true);
        // This file breaks the patient naming pattern and holds only an Id; the Single() check on
        // Patients below shows it is skipped rather than loaded.
        File.WriteAllText(data + "/Patients/plain.json", "{\"Id\":\"x\"}");

        string cwd = Environment.CurrentDirectory;
        // GPData.path and close.param are used as relative paths, so the working directory must be
        // the temporary folder while the scene runs.
        Directory.SetCurrentDirectory(dir);
        try
        {
            // The path is written with a trailing newline, yet GPDataFolderPath is expected to
            // equal the folder without it.
            File.WriteAllText("GPData.path", data + "\n");
            // Resetting first keeps engine state from any earlier test out of this start.
            Engine.Reset();
            Engine.LoadScene("Main", Program.BuildScene);
            // A single frame is enough for the whole startup load to finish before the assertions.
            Engine.RunFrame();

            GPManager gp = InterfaceManager.singleton.sceneScript.GPManager;
            Assert.Equal(data, InterfaceManager.singleton.GPDataFolderPath);
            Assert.Equal("English", gp.GlobalSettings.language);
            Assert.Equal("Martin", gp.PractionnerManager.Practionners.Single().UserInformations.LastName);
            Assert.Equal(patient.Id, gp.PatientManager.Patients.Single().Id);
            Assert.Equal("Bernard", gp.DoctorManager.Doctors.Single().UserInformations.LastName);
            Assert.Equal("Vertiges", gp.pathologies.Single().value);
            Assert.Equal("ORL", gp.specialities.Single().value);
            Assert.Contains(gp.ModuleManager.Modules, x => x.Id == "ab845b414eac48ffad340b1b1b7abf20");
            Assert.Contains(gp.PackageManager.Packages, x => x.ModuleIds.Contains("ab845b414eac48ffad340b1b1b7abf20"));
            // The search bar lists patients as last name then first name, so Paul Durand appears
            // as "Durand Paul".
            Assert.Equal(new[] { "Durand Paul" }, InterfaceManager.singleton.patientSearchBar.options);
            // The test never creates Sessions, so its presence shows that startup made it.
            Assert.True(Directory.Exists(data + "/Sessions"));

            // An empty close.param is enough: on the next frame the program quits and removes the
            // file.
            File.WriteAllText("close.param", string.Empty);
            Engine.RunFrame();
            Assert.True(Engine.HasQuit);
            Assert.False(File.Exists("close.param"));
        }
        finally
        {
            // The engine is reset and the old working directory restored before the delete, so the
            // temporary folder is no longer the current directory when it is removed.
            Engine.Reset();
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(dir, true);
        }
    }
}
