/*
 * Wraps a list of Patient records. Both copying constructors, and Clone through them, pass the
 * source list through Clone<Patient> and use an empty list when it is null. AddPatient appends the
 * given reference as is, with no copy and no duplicate check.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PatientManager
{
    public PatientManager()
    {
        this.Patients = new List< Patient >();
    }

    public PatientManager( List< Patient > patients )
    {
        this.Patients = patients != null ? patients.Clone<Patient>() as List< Patient > : new List< Patient >();
    }

    public PatientManager( PatientManager other )
    {
        this.Patients = other.Patients != null ? other.Patients.Clone<Patient>() as List< Patient > : new List< Patient >();
    }

    public void AddPatient( Patient patient )
    {
        this.Patients.Add( patient );
    }

    public PatientManager Clone()
    {
        return new PatientManager( this );
    }

    public List< Patient > Patients;
};
