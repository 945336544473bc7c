/*
 * Keeps AParameter values in a string-keyed dictionary. Both copying constructors, and Clone
 * through them, build a new dictionary that holds a clone of each non-null value and keeps null
 * values as null. AddParameter stores the given reference uncloned and silently replaces any value
 * already under the same key.
 */
using System.Collections.Generic;
using System.Linq;

public class ParameterManager
{
    public Dictionary<string, AParameter> Parameters;

    public ParameterManager()
    {
        this.Parameters = new Dictionary<string, AParameter>();
    }

    public ParameterManager( Dictionary<string, AParameter> parameters )
    {
        this.Parameters = parameters.ToDictionary(x => x.Key, x => x.Value != null ? x.Value.Clone() : null);
    }

    public ParameterManager( ParameterManager other )
    {
        this.Parameters = other.Parameters.ToDictionary(x => x.Key, x => x.Value != null ? x.Value.Clone() : null);
    }

    public void AddParameter( string key, AParameter value )
    {
        this.Parameters[ key ] = value;
    }

    public ParameterManager Clone()
    {
        return new ParameterManager( this );
    }
};
