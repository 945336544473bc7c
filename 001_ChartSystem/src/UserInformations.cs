using System;

/// <summary>
/// Identity and contact details shared by practitioners, patients and doctors.
/// A ZipCode of -1 means none was given.
/// </summary>
[Serializable]
public class UserInformations
{
    public string FirstName;
    public string LastName;
    public string Address;
    public string City;
    public int ZipCode;
    public string PhoneNumber;
    public string Mail;

    /// <summary>
    /// Default constructor, initialize the class to an empty one.
    /// </summary>
    public UserInformations()
    {
        FirstName = string.Empty;
        LastName = string.Empty;
        Address = string.Empty;
        City = string.Empty;
        ZipCode = -1;
        PhoneNumber = string.Empty;
        Mail = string.Empty;
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    public UserInformations(UserInformations other)
    {
        FirstName = other.FirstName != null ? other.FirstName.Clone() as string : string.Empty;
        LastName = other.LastName != null ? other.LastName.Clone() as string : string.Empty;
        Address = other.Address != null ? other.Address.Clone() as string : string.Empty;
        City = other.City != null ? other.City.Clone() as string : string.Empty;
        ZipCode = other.ZipCode;
        PhoneNumber = other.PhoneNumber != null ? other.PhoneNumber.Clone() as string : string.Empty;
        Mail = other.Mail != null ? other.Mail.Clone() as string : string.Empty;
    }

    /// <summary>
    /// Used to clone this instance without heritating from ICloneable.
    /// </summary>
    public UserInformations Clone()
    {
        return new UserInformations(this);
    }

    public override int GetHashCode()
    {
        return (FirstName ?? string.Empty).GetHashCode() ^
               (LastName ?? string.Empty).GetHashCode() ^
               (Address ?? string.Empty).GetHashCode() ^
               (City ?? string.Empty).GetHashCode() ^
               ZipCode.GetHashCode() ^
               (PhoneNumber ?? string.Empty).GetHashCode() ^
               (Mail ?? string.Empty).GetHashCode();
    }
}
