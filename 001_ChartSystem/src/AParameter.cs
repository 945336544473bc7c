/*
 * Describes a parameter with a name dictionary, an untyped content value, display affixes and a
 * role mask. It follows the same identity pattern as the module and package classes: a fresh GUID
 * per instance, equality and hashing by Id and exact type, and a Clone that keeps the source Id.
 */
using System;
using System.Collections.Generic;
using I2.Loc;

public class AParameter
{
    /// <summary>
    /// Each value is a single bit, so roles can be OR-combined. The default mask INPARAMETER |
    /// OUTPARAMETER | RESULTPARAMETER is 1 | 2 | 4 = 7, with all three bits set.
    /// </summary>
    public enum Type
    {
        INPARAMETER = 1,
        OUTPARAMETER = 2,
        RESULTPARAMETER = 4
    }

    public string Id;
    public Dictionary<string, string> Name;
    public object Content;
    public bool Visibility;
    public AParameter.Type ParamType;
    public string Suffix;
    public string Prefix;
    public bool IsDirector;

    public AParameter()
    {
        Id = Guid.NewGuid().ToString("N");
        Name = new Dictionary<string, string>();
        Content = null;
        Visibility = true;
        ParamType = Type.INPARAMETER | Type.OUTPARAMETER | Type.RESULTPARAMETER;
        Suffix = string.Empty;
        Prefix = string.Empty;
        IsDirector = false;
    }

    public AParameter(
        Dictionary<string, string> name,
        System.Object content = null,
        bool visibility = true,
        AParameter.Type paramType = Type.INPARAMETER | Type.OUTPARAMETER | Type.RESULTPARAMETER,
        string suffix = "",
        string prefix = "",
        bool isDirector = false)
    {
        Id = Guid.NewGuid().ToString("N");
        // The new dictionary is sized to the source count and reuses its key comparer, so keys are
        // looked up the same way after copying. Each value is cloned, so a null value throws
        // NullReferenceException.
        Name = name != null ? new Dictionary<string, string>(name.Count, name.Comparer) : new Dictionary<string, string>();
        if (name != null)
        {
            foreach (var entry in name)
            {
                Name.Add(entry.Key, entry.Value.Clone() as string);
            }
        }
        // Content is assigned by reference, so this parameter and the caller share the same
        // content object; only the strings and the name dictionary are duplicated.
        Content = content;
        Visibility = visibility;
        ParamType = paramType;
        Suffix = (suffix != null) ? suffix.Clone() as string : string.Empty;
        Prefix = (prefix != null) ? prefix.Clone() as string : string.Empty;
        IsDirector = isDirector;
    }

    public AParameter(AParameter other)
    {
        Id = Guid.NewGuid().ToString("N");
        Name = other.Name != null ? new Dictionary<string, string>(other.Name.Count, other.Name.Comparer) : new Dictionary<string, string>();
        if (other.Name != null)
        {
            foreach (var entry in other.Name)
            {
                Name.Add(entry.Key, entry.Value.Clone() as string);
            }
        }
        Content = other.Content;
        Visibility = other.Visibility;
        ParamType = other.ParamType;
        Suffix = (other.Suffix != null) ? other.Suffix.Clone() as string : string.Empty;
        Prefix = (other.Prefix != null) ? other.Prefix.Clone() as string : string.Empty;
        IsDirector = other.IsDirector;
    }

    public AParameter Clone()
    {
        var newParameter = new AParameter(this);
        if (newParameter != null)
        {
            // A null source Id falls back to a fresh GUID here rather than to an empty string, so
            // GetHashCode still has a value to hash.
            newParameter.Id = Id != null ? Id.Clone() as string : Guid.NewGuid().ToString("N");
        }
        return newParameter;
    }
    public static bool operator ==(AParameter _this, AParameter other)
    {
        if (ReferenceEquals(_this, null))
            return ReferenceEquals(other, null);
        return _this.Equals(other);
    }

    public static bool operator !=(AParameter _this, AParameter other)
    {
        return !(_this == other);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        var aParameter = obj as AParameter;

        return Id == aParameter.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
