/*
 * Holds a display preset for a module id: a graph type, flags for showing input and output values,
 * and a list of activated property state names. Construction turns null input into empty values
 * and draws a new Id. Equality and hashing use Id alone, so the copy constructor yields an unequal
 * preset and Clone an equal one.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Preset
{
    public Preset()
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.ModuleId = string.Empty;
        this.GraphType = AModule.GraphType.UNKNOWN;
        // New presets show input values but hide output values, with GraphType UNKNOWN.
        this.DisplayInputValues = true;
        this.DisplayOutputValues = false;
        this.ActivatedPropertyStates = new List< string >();
    }

    public Preset( string moduleId, 
            AModule.GraphType graphType = AModule.GraphType.UNKNOWN, 
            bool displayInputValues = true, 
            bool displayOutputValues = false,
            List< string > activatedPropertyStates = null )
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.ModuleId = moduleId != null ? moduleId.Clone() as String : string.Empty;
        this.GraphType = graphType;
        this.DisplayInputValues = displayInputValues;
        this.DisplayOutputValues = displayOutputValues;
        this.ActivatedPropertyStates = activatedPropertyStates != null ? activatedPropertyStates.Clone() as List< string > : new List< string >();
    }

    public Preset( Preset other )
    {
        this.Id = Guid.NewGuid().ToString( "N" );
        this.ModuleId = other.ModuleId != null ? other.ModuleId.Clone() as String : string.Empty;
        this.GraphType = other.GraphType;
        this.DisplayInputValues = other.DisplayInputValues;
        this.DisplayOutputValues = other.DisplayOutputValues;
        this.ActivatedPropertyStates = other.ActivatedPropertyStates != null ? other.ActivatedPropertyStates.Clone() as List< string > : new List< string >();
    }

    /// <summary>
    /// Keeps this Id on the copy. Practionner copies its UserPresets through here, so its presets
    /// stay equal to the originals.
    /// </summary>
    public Preset Clone()
    {
        Preset tmp = new Preset( this );
        if( tmp != null )
        {
            tmp.Id = this.Id != null ? this.Id.Clone() as String : string.Empty;
        }
        return tmp;
    }

    public static bool operator == ( Preset _this, Preset other )
    {
        if ( object.ReferenceEquals( _this, null ) )
            return object.ReferenceEquals( other, null );
        return _this.Equals( other );
    }

    public static bool operator != ( Preset _this, Preset other )
    {
        return !( _this == other );
    }

    public override bool Equals( object obj )
    {
        // Exact runtime types must match; only Id is compared after that.
        if ( obj == null || this.GetType() != obj.GetType() )
        {
            return false;
        }

        Preset other = obj as Preset;
        return this.Id == other.Id;
    }

    public override int GetHashCode()
    {
        // Throws if Id has been set to null; constructors and Clone never leave it null.
        return Id.GetHashCode();
    }

    public string Id;
    public string ModuleId;
    public AModule.GraphType GraphType;
    public bool DisplayInputValues;
    public bool DisplayOutputValues;
    public List< string > ActivatedPropertyStates;
};
