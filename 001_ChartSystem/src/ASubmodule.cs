/*
 * Models a named process element that carries its own ParameterManager. A hex Id drives ==, !=,
 * Equals and GetHashCode. The name constructor and the copy constructor turn a null name into an
 * empty string, copy the source parameters through Clone and always mint a new Id. Only Clone
 * keeps the source Id, so only its result equals the source.
 */
using Newtonsoft.Json;
using System;

/// <summary>
/// <para>Un ASubmodule est un element du processus basé sur un ensemble de parametres et un module du jeu </para>
/// </summary>
public class ASubmodule
{
    public string Id;
    public string Name;
    public ParameterManager ParameterManager;

    public ASubmodule()
    {
        Id = Guid.NewGuid().ToString("N");
        Name = string.Empty;
        ParameterManager = new ParameterManager();
    }

    public ASubmodule(string name, ParameterManager parameterManager = null)
    {
        Id = Guid.NewGuid().ToString("N");
        // Every constructor leaves Name non-null.
        Name = (name != null) ? name.Clone() as string : string.Empty;
        if (parameterManager != null)
            this.ParameterManager = parameterManager.Clone();
        else
            ParameterManager = new ParameterManager();
    }

    public ASubmodule(ASubmodule other)
    {
        Id = Guid.NewGuid().ToString("N");
        Name = (other.Name != null) ? other.Name.Clone() as string : string.Empty;
        if (other.ParameterManager != null)
            this.ParameterManager = other.ParameterManager.Clone();
        else
            ParameterManager = new ParameterManager();
    }


    public void AddParameter(string key, AParameter value)
    {
        // This writes into the submodule's own manager, which every constructor sets to a non-null
        // instance.
        ParameterManager.AddParameter(key, value);
    }

    public ASubmodule Clone()
    {
        ASubmodule clone = new ASubmodule(this);
        if (clone != null)
        {
            // Overwriting the fresh Id from the copy constructor keeps the clone equal to, and
            // hashing like, this submodule.
            clone.Id = (this.Id != null) ? this.Id.Clone() as string : string.Empty;            
        }

        return clone;
    }

    public static bool operator ==(ASubmodule _this, ASubmodule other)
    {
        // A null left side equals only a null right side. Otherwise Equals returns false for a
        // null right side.
        if (Object.ReferenceEquals(_this, null))
        {
            return Object.ReferenceEquals(other, null);
        }

        return _this.Equals(other);
    }

    public static bool operator !=(ASubmodule _this, ASubmodule other)
    {
        return (!(_this == other));
    }


    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (GetType() != obj.GetType()) return false;

        ASubmodule other = (obj as ASubmodule);
        return (this.Id == other.Id);
    }

    public override int GetHashCode()
    {
        // Hashing by Id matches Equals, so a submodule stays findable in a hash set only while its
        // Id is left unchanged after insertion.
        return Id.GetHashCode();
    }
}
