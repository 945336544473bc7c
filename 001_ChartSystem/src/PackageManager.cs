/*
 * Holds a list of APackage objects. The list and copy constructors store the result of the Clone
 * extension instead of the list they are given, and use an empty list when it is null. Clone
 * builds a new manager through the copy constructor.
 */
using System.Collections.Generic;

public class PackageManager
{
    public List<APackage> Packages;

    public PackageManager()
    {
        Packages = new List<APackage>();
    }

    public PackageManager(List<APackage> packages)
    {
        Packages = packages != null ? packages.Clone<APackage>() as List<APackage> : new List<APackage>();
    }

    /// <summary>
    /// other itself must not be null; only its list is checked.
    /// </summary>
    public PackageManager(PackageManager other)
    {
        Packages = other.Packages != null ? other.Packages.Clone<APackage>() as List<APackage> : new List<APackage>();
    }

    public void AddPackage(APackage package)
    {
        Packages.Add(package);
    }

    public PackageManager Clone()
    {
        return new PackageManager(this);
    }
}
