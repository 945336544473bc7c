/*
 * Holds a list of AModule objects. The list and copy constructors store the result of the Clone
 * extension instead of the list they are given, and use an empty list when it is null. Clone
 * builds a new manager through the copy constructor.
 */
using System.Collections.Generic;

public class ModuleManager
{
    public List<AModule> Modules;

    public ModuleManager()
    {
        Modules = new List<AModule>();
    }

    public ModuleManager(List<AModule> modules)
    {
        Modules = modules != null ? modules.Clone<AModule>() as List<AModule> : new List<AModule>();
    }

    /// <summary>
    /// other itself must not be null; only its list is checked.
    /// </summary>
    public ModuleManager(ModuleManager other)
    {
        Modules = other.Modules != null ? other.Modules.Clone<AModule>() as List<AModule> : new List<AModule>();
    }

    public void AddModule(AModule module)
    {
        Modules.Add(module);
    }

    public ModuleManager Clone()
    {
        return new ModuleManager(this);
    }
}
