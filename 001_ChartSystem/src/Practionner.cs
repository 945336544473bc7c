/*
 * Holds one Practionner account. It carries login fields (Password, a secret question and answer,
 * an attempt counter), a Rule access level, several string lists, string-keyed lists in
 * SharedPatients and string-keyed Preset objects in UserPresets. Every constructor draws a new Id
 * and leaves each reference field non-null, turning null input into empty strings, lists or
 * dictionaries. Equality and hashing use Id alone, so the copy constructor yields an unequal
 * record while Clone keeps the Id and yields an equal one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class Practionner
{
    /// <summary>
    /// As a field initializer it starts empty under every constructor. Neither copying constructor
    /// carries it over, so copies and clones always have it empty.
    /// </summary>
    public string lockedAtDate = string.Empty;

    public Practionner()
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.UserInformations = new UserInformations();
        this.Password = string.Empty;
        this.RegistrationDate = new DateTime?();
        this.InformationsSharedWith = new List< string >();
        this.Adeli = string.Empty;
        this.AdditionalNotes = string.Empty;
        this.Specialty = string.Empty;
        this.PackagesAvailable = new List< string >();
        this.SharedPatients = new Dictionary< string, List<string> >();
        this.SecretQuestion = string.Empty;
        this.SecretAnswer = string.Empty;
        this.AllPatients = new List<string>();
        this.UserPresets = new Dictionary< string, Preset >();
        // New accounts start with Standard access and no counted password attempts.
        rule = Rule.Standard;
        passwordAttemps = 0;
    }

    /// <summary>
    /// Null arguments become empty strings, lists or dictionaries; rule and passwordAttemps are
    /// stored as given.
    /// </summary>
    public Practionner( 
        UserInformations userInformations, 
        string password = "", 
        DateTime? registrationDate = null,
        List< string > informationsSharedWith = null,
        string adeli = "",
        string additionalNotes = "",
        string specialty = "",
        List< string > packagesAvailable = null,
        Dictionary< string, List<string> > sharedPatients = null,
        string secretQuestion = "",
        string secretAnswer = "",
        List< string > allPatients = null,
        Dictionary< string, Preset > userPresets = null,
        Rule rule = Rule.Standard, int passwordAttemps = 0 )
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.UserInformations = userInformations != null ? userInformations.Clone() : new UserInformations();
        this.Password = password != null ? password.Clone() as String : string.Empty;
        this.RegistrationDate = registrationDate;
        this.InformationsSharedWith = informationsSharedWith != null ? informationsSharedWith.Clone() as List< string > : new List< string >();
        this.Adeli = adeli != null ? adeli.Clone() as String : string.Empty;
        this.AdditionalNotes = additionalNotes != null ? additionalNotes.Clone() as String : string.Empty;
        this.Specialty = specialty != null ? specialty.Clone() as String : string.Empty;
        this.PackagesAvailable = packagesAvailable != null ? packagesAvailable.Clone() as List< string > : new List< string >();
        // Builds a new dictionary whose keys and list values each pass through Clone, so adding or
        // removing keys later does not touch the caller's dictionary.
        this.SharedPatients = sharedPatients != null ? sharedPatients.ToDictionary( t => t.Key.Clone() as string, t => t.Value.Clone() as List<string> ) : new Dictionary< string, List<string> >();
        this.SecretQuestion = secretQuestion != null ? secretQuestion.Clone() as String : string.Empty;
        this.SecretAnswer = secretAnswer != null ? secretAnswer.Clone() as String : string.Empty;
        this.AllPatients = allPatients != null ? allPatients.Clone() as List< string > : new List< string >();
        // Every Preset value must be non-null, since its Clone is called unchecked. Preset.Clone
        // keeps each preset's Id, so the copied presets still equal the originals.
        this.UserPresets = userPresets != null ? userPresets.ToDictionary( t => t.Key.Clone() as string, t => t.Value.Clone() ) : new Dictionary< string, Preset >();
        this.rule = rule;
        this.passwordAttemps = passwordAttemps;
    }

    /// <summary>
    /// Repeats the same copying from other, so other must not be null; the result gets a fresh Id
    /// and is not equal to other.
    /// </summary>
    public Practionner( Practionner other )
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.UserInformations = other.UserInformations != null ? other.UserInformations.Clone() : new UserInformations();
        this.Password = other.Password != null ? other.Password.Clone() as String : string.Empty;
        this.RegistrationDate = other.RegistrationDate;
        this.InformationsSharedWith = other.InformationsSharedWith != null ? other.InformationsSharedWith.Clone() as List< string > : new List< string >();
        this.Adeli = other.Adeli != null ? other.Adeli.Clone() as String : string.Empty;
        this.AdditionalNotes = other.AdditionalNotes != null ? other.AdditionalNotes.Clone() as String : string.Empty;
        this.Specialty = other.Specialty != null ? other.Specialty.Clone() as String : string.Empty;
        this.PackagesAvailable = other.PackagesAvailable != null ? other.PackagesAvailable.Clone() as List< string > : new List< string >();
        this.SharedPatients = other.SharedPatients != null ? other.SharedPatients.ToDictionary( t => t.Key.Clone() as string, t => t.Value.Clone() as List<string> ) : new Dictionary< string, List<string> >();
        this.SecretQuestion = other.SecretQuestion != null ? other.SecretQuestion.Clone() as String : string.Empty;
        this.SecretAnswer = other.SecretAnswer != null ? other.SecretAnswer.Clone() as String : string.Empty;
        this.AllPatients = other.AllPatients != null ? other.AllPatients.Clone() as List< string > : new List< string >();
        this.UserPresets = other.UserPresets != null ? other.UserPresets.ToDictionary( t => t.Key.Clone() as string, t => t.Value.Clone() ) : new Dictionary< string, Preset >();
        this.rule = other.rule;
        this.passwordAttemps = other.passwordAttemps;
    }

    /// <summary>
    /// Overwrites the copy's fresh Id with this one, so the clone equals and hashes like the
    /// original.
    /// </summary>
    public Practionner Clone()
    {
        Practionner tmp = new Practionner( this );
        if( tmp != null )
        {
            tmp.Id = this.Id != null ? this.Id.Clone() as String : string.Empty;
        }
        return tmp;
    }

    
    public static bool operator == ( Practionner _this, Practionner other )
    {
        // Testing the left side by reference avoids recursing into this operator and makes null ==
        // null true.
        if ( object.ReferenceEquals( _this, null ) )
            return object.ReferenceEquals( other, null );
        return _this.Equals( other );
    }

    public static bool operator != ( Practionner _this, Practionner other )
    {
        return !( _this == other );
    }

    public override bool Equals( object obj )
    {
        // Exact runtime types must match; after that only Id is compared, ordinally.
        if ( obj == null || this.GetType() != obj.GetType() )
        {
            return false;
        }

        Practionner other = obj as Practionner;
        return this.Id == other.Id;
    }

    public override int GetHashCode()
    {
        // Consistent with Equals since both use only Id; throws if Id has been set to null.
        return Id.GetHashCode();
    }

    public string Id;
    public UserInformations UserInformations;
    public string Password;
    public DateTime? RegistrationDate;
    public List< string > InformationsSharedWith;
    public string Adeli;
    public string AdditionalNotes;
    public string Specialty;
    public List< string > PackagesAvailable;
    public Dictionary< string, List<string> > SharedPatients;
    public string SecretQuestion;
    public string SecretAnswer;
    public List< string > AllPatients;
    public Dictionary< string, Preset > UserPresets;
    public Rule rule;
    public int passwordAttemps;

    /// <summary>
    /// Standard is 0, so a Rule field that is never assigned also reads as Standard.
    /// </summary>
    public enum Rule
    {
        Standard = 0,
        Admin = 1
    };
};
