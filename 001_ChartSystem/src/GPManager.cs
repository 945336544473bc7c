using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everything the launcher has loaded from the data folder and the current selection
/// (practitioner, patient, doctor, session). SceneScript holds the one instance.
/// </summary>
public class GPManager
{
    public GPManagerSettings GlobalSettings = new GPManagerSettings();

    public PractionnerManager PractionnerManager = new PractionnerManager();
    public PatientManager PatientManager = new PatientManager();
    public DoctorManager DoctorManager = new DoctorManager();
    public ModuleManager ModuleManager = new ModuleManager();
    public PackageManager PackageManager = new PackageManager();
    public SessionManager SessionManager = new SessionManager();

    public List<APathologie> pathologies = new List<APathologie>();
    public List<ASpeciality> specialities = new List<ASpeciality>();

    public Practionner CurrentPractionner;
    public Patient CurrentPatient;
    public Doctor CurrentDoctor;
    public Session CurrentSession;
    public GameObject CurrentSessionGO;

    /// <summary>
    /// Ids of the modules whose sessions are listed; empty lists them all.
    /// </summary>
    public List<string> ModuleIDsFilter = new List<string>();

    /// <summary>
    /// The callers write the record's file themselves.
    /// </summary>
    public void AddPractionner(Practionner practionner)
    {
        PractionnerManager.AddPractionner(practionner);
    }

    public void AddPatient(Patient patient)
    {
        PatientManager.AddPatient(patient);
    }

    public void AddDoctor(Doctor doctor)
    {
        DoctorManager.AddDoctor(doctor);
    }
}
