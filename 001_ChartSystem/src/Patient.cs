/*
 * Holds one patient record: dates, attached doctor and Practionner id strings, a list of session
 * strings and other text fields. Every constructor draws a new Id and leaves each reference field
 * non-null, turning null input into an empty string, an empty list or a new UserInformations.
 * Equals, both operators and GetHashCode use Id alone and ignore every other field. As a result,
 * the copy constructor yields an unequal patient, while Clone keeps the Id and yields an equal
 * one.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Patient
{
    public Patient()
    {
        // The "N" format writes the Guid as 32 hex digits with no hyphens.
        this.Id = Guid.NewGuid().ToString( "N" );
        this.UserInformations = new UserInformations();
        // An empty DateTime? is null, so new patients have no birth or registration date until one
        // is set.
        this.BirthDate = new DateTime?();
        this.DoctorIDAttached = string.Empty;
        this.SessionsID = new List< string >();
        this.Pathology = string.Empty;
        this.Gender = Gender.UNKNOWN;
        this.RegistrationDate = new DateTime?();
        this.PractionnerIDAttached = string.Empty;
        this.SocSecurityNumber = string.Empty;
    }

    /// <summary>
    /// Null arguments become empty values. So pathology and socSecurityNumber, which default to "",
    /// and the id strings, which default to null, all end up as empty strings.
    /// </summary>
    public Patient( UserInformations userInformations, DateTime? birthDate = null, string doctorIDAttached = null, List< string > sessionsID = null, string pathology = "", Gender gender = Gender.UNKNOWN, DateTime? registrationDate = null, string practionnerIDAttached = null, string socSecurityNumber = "" ) 
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.UserInformations = userInformations != null ? userInformations.Clone() : new UserInformations();
        this.BirthDate = birthDate;
        this.DoctorIDAttached = doctorIDAttached != null ? doctorIDAttached.Clone() as String : string.Empty;
        this.SessionsID = sessionsID != null ? sessionsID.Clone() as List< string > : new List< string >();
        this.Pathology = pathology != null ? pathology.Clone() as String : string.Empty;
        this.Gender = gender;
        this.RegistrationDate = registrationDate;
        this.PractionnerIDAttached = practionnerIDAttached != null ? practionnerIDAttached.Clone() as String : string.Empty;
        this.SocSecurityNumber = socSecurityNumber != null ? socSecurityNumber.Clone() as String : string.Empty;
    }

    /// <summary>
    /// Copies every field of other but draws a fresh Id, so the result is not equal to other.
    /// </summary>
    public Patient( Patient other )
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.UserInformations = other.UserInformations != null ? other.UserInformations.Clone() : new UserInformations();
        this.BirthDate = other.BirthDate;
        this.DoctorIDAttached = other.DoctorIDAttached != null ? other.DoctorIDAttached.Clone() as String : string.Empty;
        this.SessionsID = other.SessionsID != null ? other.SessionsID.Clone() as List< string > : new List< string >();
        this.Pathology = other.Pathology != null ? other.Pathology.Clone() as String : string.Empty;
        this.Gender = other.Gender;
        this.RegistrationDate = other.RegistrationDate;
        this.PractionnerIDAttached = other.PractionnerIDAttached != null ? other.PractionnerIDAttached.Clone() as String : string.Empty;
        this.SocSecurityNumber = other.SocSecurityNumber != null ? other.SocSecurityNumber.Clone() as String : string.Empty;
    }

    /// <summary>
    /// Builds a copy, then overwrites its fresh Id with this one, so the clone equals and hashes
    /// like the original.
    /// </summary>
    public Patient Clone()
    {
        Patient tmp = new Patient( this );
        if( tmp != null )
        {
            tmp.Id = this.Id != null ? this.Id.Clone() as String : string.Empty;
        }
        return tmp;
    }

    public static bool operator == ( Patient _this, Patient other )
    {
        // Testing the left side by reference avoids recursing into this operator and lets null ==
        // null be true.
        if ( object.ReferenceEquals( _this, null ) )
            return object.ReferenceEquals( other, null );
        return _this.Equals( other );
    }

    public static bool operator != ( Patient _this, Patient other )
    {
        return !( _this == other );
    }

    public override bool Equals( object obj )
    {
        // Requires the exact runtime type, so an instance of a subclass never equals a plain
        // Patient with the same Id.
        if ( obj == null || this.GetType() != obj.GetType() )
        {
            return false;
        }

        Patient other = obj as Patient;
        return this.Id == other.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public string Id;
    public UserInformations UserInformations;
    public DateTime? BirthDate;
    public string DoctorIDAttached;
    public List< string > SessionsID;
    public string Pathology;
    public Gender Gender;
    public DateTime? RegistrationDate;
    public string PractionnerIDAttached;
    public string SocSecurityNumber;
};
