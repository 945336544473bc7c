/*
 * Holds a package's description as text fields plus the Ids of the modules it provides, with the
 * same identity scheme as AModule. Each instance gets a new GUID, and equality and hashing use
 * only the Id and the exact type. The copy constructor draws a new Id, while Clone keeps the
 * source Id. GetLogoPath chooses a localized logo path by the current I2 language.
 */
using System;
using System.Collections.Generic;
using I2.Loc;

public class APackage
{

    public string Id;
    public string Name;
    public string LogoPath;
    public string Documentation;
    /// <summary>
    /// AModule.IsInstalled finds the packages for a module by searching these lists for that
    /// module's Id.
    /// </summary>
    public List<string> ModuleIds;
    public string SerialNumber;
    public string MedicalDevice;
    public string Indication;
    public string LogoPath_FR;
    public string LogoPath_EN;

    /// <summary>
    /// LogoPath_FR and LogoPath_EN are not set here and stay null until assigned. GetLogoPath
    /// tolerates that through its null-or-empty check.
    /// </summary>
    public APackage()
    {
        Id = Guid.NewGuid().ToString("N");
        Name = string.Empty;
        LogoPath = string.Empty;
        Documentation = string.Empty;
        ModuleIds = new List<string>();
        SerialNumber = string.Empty;
        MedicalDevice = string.Empty;
        Indication = string.Empty;
    }

    public APackage(
        string name,
        string logoPath = "",
        string documentation = "",
        List<string> moduleIds = null,
        string serialNumber = "", string medicalDevice = "", string indication = ""
    )
    {
        Id = Guid.NewGuid().ToString("N");
        Name = (name != null) ? name.Clone() as string : string.Empty;
        LogoPath = (logoPath != null) ? logoPath.Clone() as string : string.Empty;
        Documentation = (documentation != null) ? documentation.Clone() as string : string.Empty;
        ModuleIds = (moduleIds != null) ? moduleIds.Clone() as List<string> : new List<string>();
        SerialNumber = (serialNumber != null) ? serialNumber.Clone() as string : string.Empty;
        MedicalDevice = (medicalDevice != null) ? medicalDevice.Clone() as string : string.Empty;
        Indication = (indication != null) ? indication.Clone() as string : string.Empty;
    }

    public APackage(APackage other)
    {
        // Drawing a fresh Id makes this copy a different package under Equals and ==. Clone
        // restores the source Id afterwards.
        Id = Guid.NewGuid().ToString("N");
        Name = (other.Name != null) ? other.Name.Clone() as string : string.Empty;
        LogoPath = (other.LogoPath != null) ? other.LogoPath.Clone() as string : string.Empty;
        Documentation = (other.Documentation != null) ? other.Documentation.Clone() as string : string.Empty;
        ModuleIds = (other.ModuleIds != null) ? other.ModuleIds.Clone() as List<string> : new List<string>();
        SerialNumber = (other.SerialNumber != null) ? other.SerialNumber.Clone() as string : string.Empty;
        MedicalDevice = (other.MedicalDevice != null) ? other.MedicalDevice.Clone() as string : string.Empty;
        Indication = (other.Indication != null) ? other.Indication.Clone() as string : string.Empty;
    }

    public APackage Clone()
    {
        var newPackage = new APackage(this);
        if (newPackage != null)
        {
            // Keeping the source Id makes the clone and the original compare equal and hash alike.
            // A null source Id becomes an empty string.
            newPackage.Id = Id != null ? Id.Clone() as string : string.Empty;
        }
        return newPackage;
    }

    public static bool operator ==(APackage _this, APackage other)
    {
        if (ReferenceEquals(_this, null))
            return ReferenceEquals(other, null);
        return _this.Equals(other);
    }

    public static bool operator !=(APackage _this, APackage other)
    {
        return !(_this == other);
    }

    public override bool Equals(object obj)
    {
        // Equality ignores every field but Id, so two packages with the same Name and different
        // Ids are unequal.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        var aPackage = obj as APackage;

        return Id == aPackage.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    /// <summary>
    /// Same rule as AModule: only "French" picks LogoPath_FR. A null or empty localized path falls
    /// back to LogoPath.
    /// </summary>
    public string GetLogoPath()
    {
        if (LocalizationManager.CurrentLanguage == "French")
        {
            return string.IsNullOrEmpty(LogoPath_FR) ? LogoPath : LogoPath_FR;
        }
        else
        {
            return string.IsNullOrEmpty(LogoPath_EN) ? LogoPath : LogoPath_EN;
        }
    }
}
