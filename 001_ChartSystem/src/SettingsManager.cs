using System;

/// <summary>
/// The parameter set of a module, a template or a session's inputs and outputs:
/// SessionParametersManager.ParameterManager.Parameters holds the parameters by key.
/// </summary>
[Serializable]
public class SettingsManager
{
    public ASubmodule SessionParametersManager;

    /// <summary>
    /// Default constructor, initialize the class with an empty parameter set.
    /// </summary>
    public SettingsManager()
    {
        SessionParametersManager = new ASubmodule();
    }

    /// <summary>
    /// Copy constructor: the parameters are cloned one by one.
    /// </summary>
    public SettingsManager(SettingsManager other)
    {
        SessionParametersManager = other.SessionParametersManager != null ? other.SessionParametersManager.Clone() : new ASubmodule();
    }

    /// <summary>
    /// Used to clone this instance without heritating from ICloneable.
    /// </summary>
    public SettingsManager Clone()
    {
        return new SettingsManager(this);
    }

    public override int GetHashCode()
    {
        return SessionParametersManager != null ? SessionParametersManager.GetHashCode() : 0;
    }
}
