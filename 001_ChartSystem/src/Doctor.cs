using System;
using System.Collections.Generic;

#region Doctor
/// <summary>
/// Class representing the Doctor in the local database GpData.
/// Contain also its id, which is randomly generated in its constructor.
/// </summary>
public class Doctor
{
    #region Variables
    public string Id;
    public UserInformations UserInformations;
    public string Specialty;
    public string Adeli; // Numéro ADELI / RPPS
    public List<string> PatientsIDAssigned;
    #endregion // Variables

    #region Doctor Constructors
    /// <summary>
    /// Default constructor, initialize the class to an empty one.
    /// </summary>
    public Doctor()
    {
        // "N" format gives 32 lowercase hex digits with no hyphens.
        Id = Guid.NewGuid().ToString("N");
        UserInformations = new UserInformations();
        Specialty = string.Empty;
        Adeli = string.Empty;
        PatientsIDAssigned = new List<string>();
    }

    /// <summary>
    /// Classic constructor, copying the given content into a new doctor with a new identifier.
    /// </summary>
    /// <param name="userInformations">The user informations.</param>
    /// <param name="specialty">The specialty.</param>
    /// <param name="adeli">The ADELI / RPPS number.</param>
    /// <param name="patientsIDAssigned">The identifiers of the assigned patients.</param>
    public Doctor(UserInformations userInformations, string specialty = "", string adeli = "", List<string> patientsIDAssigned = null)
    {
        Id = Guid.NewGuid().ToString("N");
        UserInformations = userInformations != null ? userInformations.Clone() : new UserInformations();
        Specialty = specialty != null ? specialty.Clone() as string : string.Empty;
        Adeli = adeli != null ? adeli.Clone() as string : string.Empty;
        // Resolves to the ICloneable overload of Extensions.Clone, which builds a new List through
        // ToList, so the cast succeeds. The ID strings themselves are shared.
        PatientsIDAssigned = patientsIDAssigned != null ? patientsIDAssigned.Clone() as List<string> : new List<string>();
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="other">Instance to copy.</param>
    public Doctor(Doctor other)
    {
        // The copy receives a fresh Id, so under Equals it is a different doctor. Clone puts the
        // source Id back.
        Id = Guid.NewGuid().ToString("N");
        UserInformations = other.UserInformations != null ? other.UserInformations.Clone() : new UserInformations();
        Specialty = other.Specialty != null ? other.Specialty.Clone() as string : string.Empty;
        Adeli = other.Adeli != null ? other.Adeli.Clone() as string : string.Empty;
        PatientsIDAssigned = other.PatientsIDAssigned != null ? other.PatientsIDAssigned.Clone() as List<string> : new List<string>();
    }
    #endregion

    #region Cloners
    /// <summary>
    /// Used to clone this instance without heritating from ICloneable.
    /// </summary>
    /// <returns>A clone of this instance.</returns>
    public Doctor Clone()
    {
        Doctor new_doctor = new Doctor(this);
        // Restoring the Id makes the clone equal to this doctor, and DoctorManager copies rely on
        // that.
        new_doctor.Id = Id != null ? Id.Clone() as string : string.Empty;
        return new_doctor;
    }

    /// <summary>
    /// A null left operand is handled here, so comparing with null never calls Equals on a null
    /// reference.
    /// </summary>
    public static bool operator ==(Doctor _this, Doctor other)
    {
        if (ReferenceEquals(_this, null))
            return ReferenceEquals(other, null);
        return _this.Equals(other);
    }

    public static bool operator !=(Doctor _this, Doctor other)
    {
        return !(_this == other);
    }

    /// <summary>
    /// Equality is by Id alone. base.GetType() is the runtime type of this, so an instance of a
    /// derived type never equals a plain Doctor.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (System.Object.ReferenceEquals(null, obj))
            return false;

        if (base.GetType() != obj.GetType())
            return false;

        var elem = obj as Doctor;
        return Id == elem.Id;
    }

    /// <summary>
    /// Id must not be null here. Hash and Equals both depend only on Id, so changing Id while a
    /// doctor sits in a hash set breaks lookups.
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
    #endregion // Cloners
}
#endregion // Doctor

#region DoctorManager
/// <summary>
/// Class holding the list of Doctors.
/// </summary>
public class DoctorManager
{
    #region Variables
    public List<Doctor> Doctors;
    #endregion // Variables

    #region UDE Constructors
    /// <summary>
    /// Default constructor, initialize the class to an empty one.
    /// </summary>
    public DoctorManager()
    {
        Doctors = new List<Doctor>();
    }

    /// <summary>
    /// Classic constructor, cloning the given list of doctors.
    /// </summary>
    /// <param name="doctors">The doctors to clone.</param>
    public DoctorManager(List<Doctor> doctors)
    {
        // Each doctor is cloned with its Id kept, so the new list holds equal but separate
        // objects. A null list gives an empty one.
        Doctors = doctors != null ? doctors.Clone<Doctor>() as List<Doctor> : new List<Doctor>();
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="other">Instance to copy.</param>
    public DoctorManager(DoctorManager other)
    {
        Doctors = other.Doctors != null ? other.Doctors.Clone<Doctor>() as List<Doctor> : new List<Doctor>();
    }
    #endregion

    #region Method
    /// <summary>
    /// Stores the caller's object as is, with no null check, no duplicate-Id check and no clone.
    /// </summary>
    public void AddDoctor(Doctor doctor)
    {
        Doctors.Add(doctor);
    }
    #endregion // Method

    #region Cloners
    /// <summary>
    /// Used to clone this instance without heritating from ICloneable.
    /// </summary>
    /// <returns>A clone of this instance.</returns>
    public DoctorManager Clone()
    {
        return new DoctorManager(this);
    }
    #endregion // Cloners
}
#endregion // DoctorManager
