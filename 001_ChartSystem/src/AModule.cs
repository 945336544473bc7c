/*
 * Holds one module's description: text fields, a settings manager, a default preset, a family, a
 * usage and a list of chart kinds. Each instance gets a fresh 32-hex-digit GUID as Id. Equality,
 * hashing and both operators compare only that Id and the exact runtime type. The copy constructor
 * gives the copy a new identity, while Clone keeps the source Id so the copy equals the original.
 * GetLogoPath picks a logo by the current I2 language, and IsInstalled searches the module
 * locations on disk for a package that lists this module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Interface;
using Newtonsoft.Json;

public class AModule
{
    public enum GraphType
    {
        UNKNOWN = -1,
        HISTOGRAM,
        LINECHART,
        RADAR,
        PIE,
        VVSCHART,
        IMAGE
    }

    /// <summary>
    /// Values from NEURO on are bits or their sums: NEURO 1, BALANCE 2, FUNCTIONAL 4,
    /// MOTIONSICKNESS 8. Each combined name is therefore the OR of its parts, e.g. NEURO | BALANCE
    /// = 3 = NEURO_BALANCE, and all three together give 7.
    /// </summary>
    public enum ModuleFamily
    {
        NONE = 0,
        NEURO,
        BALANCE,
        NEURO_BALANCE,
        FUNCTIONAL,
        NEURO_FUNCTIONAL,
        BALANCE_FUNCTIONAL,
        NEURO_BALANCE_FUNCTIONAL,
        MOTIONSICKNESS
    }

    /// <summary>
    /// BOTH is 3, the OR of REEDUCATION 1 and RESULTS 2.
    /// </summary>
    public enum ModuleUsage
    {
        NONE = 0,
        REEDUCATION,
        RESULTS,
        BOTH
    }

    public string Id;
    public string Name;
    public string LogoPath;
    public string Description;
    public SettingsManager SettingsManager;
    public string SerialNumber;
    public string MedicalDevice;
    public string Indication;
    public ModuleFamily Family = ModuleFamily.NONE;
    public ModuleUsage Usage = ModuleUsage.NONE;
    public List<GraphType> GraphTypes;
    public Preset DefaultPreset;
    /// <summary>
    /// No constructor fills or copies this list, so a module made by the copy constructor or by
    /// Clone starts with it empty.
    /// </summary>
    public List<string> PathologyHashCodeList = new List<string>();
    public string LogoPath_EN;
    public string LogoPath_FR;

    public AModule()
    {
        Id = Guid.NewGuid().ToString("N");
        Name = string.Empty;
        LogoPath_EN = string.Empty;
        LogoPath_FR = string.Empty;
        Description = string.Empty;
        SettingsManager = new SettingsManager();
        SerialNumber = string.Empty;
        MedicalDevice = string.Empty;
        Indication = string.Empty;
        Family = ModuleFamily.NONE;
        Usage = ModuleUsage.NONE;
        GraphTypes = new List<GraphType>();
        DefaultPreset = new Preset();
    }

    public AModule(
        string name,
        string logoPath_EN = "", string logoPath_FR = "",
        string description = "",
        SettingsManager settingsManager = null,
        string serialNumber = "", string medicalDevice = "", string indication = "",
        ModuleFamily family = ModuleFamily.NONE, ModuleUsage usage = ModuleUsage.NONE,
        List<GraphType> graphTypes = null,
        Preset defaultPreset = null
    )
    {
        Id = Guid.NewGuid().ToString("N");
        // Null text arguments become empty strings. GraphTypes is copied into a new list, and the
        // settings and preset come from their own Clone methods, so later changes to the caller's
        // list don't reach this module.
        Name = (name != null) ? name.Clone() as string : string.Empty;
        LogoPath_EN = (logoPath_EN != null) ? logoPath_EN.Clone() as string : string.Empty;
        LogoPath_FR = (logoPath_FR != null) ? logoPath_FR.Clone() as string : string.Empty;
        Description = (description != null) ? description.Clone() as string : string.Empty;
        SettingsManager = (settingsManager != null) ? settingsManager.Clone() : new SettingsManager();
        SerialNumber = (serialNumber != null) ? serialNumber.Clone() as string : string.Empty;
        MedicalDevice = (medicalDevice != null) ? medicalDevice.Clone() as string : string.Empty;
        Indication = (indication != null) ? indication.Clone() as string : string.Empty;
        Family = family;
        Usage = usage;
        GraphTypes = (graphTypes != null) ? graphTypes.ToList() : new List<GraphType>();
        DefaultPreset = (defaultPreset != null) ? defaultPreset.Clone() : new Preset();
    }

    public AModule(AModule other)
    {
        Id = Guid.NewGuid().ToString("N");
        Name = (other.Name != null) ? other.Name.Clone() as string : string.Empty;
        LogoPath_EN = (other.LogoPath_EN != null) ? other.LogoPath_EN.Clone() as string : string.Empty;
        LogoPath_FR = (other.LogoPath_FR != null) ? other.LogoPath_FR.Clone() as string : string.Empty;
        Description = (other.Description != null) ? other.Description.Clone() as string : string.Empty;
        SettingsManager = (other.SettingsManager != null) ? other.SettingsManager.Clone() : new SettingsManager();
        SerialNumber = (other.SerialNumber != null) ? other.SerialNumber.Clone() as string : string.Empty;
        MedicalDevice = (other.MedicalDevice != null) ? other.MedicalDevice.Clone() as string : string.Empty;
        Indication = (other.Indication != null) ? other.Indication.Clone() as string : string.Empty;
        Family = other.Family;
        Usage = other.Usage;
        GraphTypes = (other.GraphTypes != null) ? other.GraphTypes.ToList() : new List<GraphType>();
        DefaultPreset = (other.DefaultPreset != null) ? other.DefaultPreset.Clone() : new Preset();
    }

    public AModule Clone()
    {
        var newModule = new AModule(this);
        if (newModule != null)
        {
            // The copy constructor drew a new Id; restoring the source Id here makes the clone
            // equal to the original with the same hash code, so it can stand in for it in keyed
            // collections.
            newModule.Id = Id != null ? Id.Clone() as string : string.Empty;
        }
        return newModule;
    }

    public static bool operator ==(AModule _this, AModule other)
    {
        // Two nulls are equal, a null left side against a non-null right side is not, and Equals
        // returns false for a null right side.
        if (ReferenceEquals(_this, null))
            return ReferenceEquals(other, null);
        return _this.Equals(other);
    }

    public static bool operator !=(AModule _this, AModule other)
    {
        return !(_this == other);
    }

    public override bool Equals(object obj)
    {
        // A subclass instance never equals a plain AModule with the same Id, because the runtime
        // types must match exactly.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

       var aModule = obj as AModule;
       return Id == aModule.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public string GetLogoPath()
    {
        // Only the exact language name "French" selects LogoPath_FR, and every other language uses
        // LogoPath_EN. An empty localized path falls back to LogoPath, e.g. French with
        // LogoPath_FR "" returns LogoPath.
        bool isFrench = LocalizationManager.CurrentLanguage == "French";
        if (isFrench)
        {
            return LogoPath_FR != string.Empty ? LogoPath_FR : LogoPath;
        }
        else
        {
            return LogoPath_EN != string.Empty ? LogoPath_EN : LogoPath;
        }
    }

    public bool IsInstalled()
    {
        // Only packages whose ModuleIds contain this Id are checked; with none, or with no module
        // locations, the result is false.
        List<APackage> packages = InterfaceManager.singleton.sceneScript.GPManager.PackageManager.Packages.FindAll(x => x.ModuleIds.Contains(Id));
        bool bPackage = false;
        for (int i = 0; i < InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths.Count; i++)
        {
            foreach (APackage package in packages)
            {
                // For location L and package P, the layouts are L/P/P.exe with
                // L/P/P_DATA/Resources/info.info, and the same two files under a folder named P
                // plus a bracketed suffix.
                string ETStringPath = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + '/' + package.Name + '/' + package.Name + ".exe";
                string VRStringPath = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + '/' + package.Name + " [PhysioVR]/" + package.Name + ".exe";
                string ETConfigStringPath = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + '/' + package.Name + '/' + package.Name + "_DATA/Resources/info.info";
                string VRConfigStringPath = InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.ModulesLocationPaths[i] + '/' + package.Name + " [PhysioVR]/" + package.Name + "_DATA/Resources/info.info";
                // A package counts only when both its executable and its info file exist in at
                // least one layout. The loops keep running after a match, and the result is true
                // if any location and package pair passed.
                if ((!System.IO.File.Exists(ETStringPath) || !System.IO.File.Exists(ETConfigStringPath)) && (!System.IO.File.Exists(VRStringPath) || !System.IO.File.Exists(VRConfigStringPath)))
                {
                    continue;
                }

                bPackage = true;
            }
        }

        return bPackage;
    }
}
