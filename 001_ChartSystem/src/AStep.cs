/*
 * Holds one step as a 32-digit hex Id plus its own ParameterManager. Identity, equality and
 * hashing rest on Id alone, so two steps with different parameters but the same Id compare equal.
 * Every constructor mints a fresh Id and copies any given parameters through Clone.
 */
using Newtonsoft.Json;
using System;

/// <summary>
/// <para>Une AStep est une instance de Submodule avec ces parametres </para>
/// </summary>
public class AStep
{
    public string Id;
    public ParameterManager ParameterManager;

    public AStep()
    {
        Id = Guid.NewGuid().ToString("N");
        ParameterManager = new ParameterManager();
    }

    public AStep (ParameterManager parameterManager)
    {
        Id = Guid.NewGuid().ToString("N");
        if (parameterManager != null)
            this.ParameterManager = parameterManager.Clone();
        else
            ParameterManager = new ParameterManager();
    }

    public AStep(AStep other)
    {
        Id = Guid.NewGuid().ToString("N");
        if (other.ParameterManager != null)
            this.ParameterManager = other.ParameterManager.Clone();
        else
            ParameterManager = new ParameterManager();
    }

    public AStep Clone()
    {
        // The copy constructor mints a new Id. Restoring this.Id afterwards is what makes the
        // clone equal its source, whereas new AStep(other) never does.
        AStep clone = new AStep(this);
        if (clone != null)
        {
            clone.Id = (this.Id != null) ? this.Id.Clone() as string : string.Empty;
        }

        return clone;
    }

    public static bool operator ==(AStep _this, AStep other)
    {
        if (Object.ReferenceEquals(_this, null))
        {
            return Object.ReferenceEquals(other, null);
        }

        return _this.Equals(other);
    }

    public static bool operator !=(AStep _this, AStep other)
    {
        return (!(_this == other));
    }


    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        // Types must match exactly, so a derived instance never equals a plain AStep even when the
        // Ids match.
        if (GetType() != obj.GetType()) return false;

        AStep other = (obj as AStep);
        return (this.Id == other.Id);
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

}
