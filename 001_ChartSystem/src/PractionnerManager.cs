/*
 * Wraps a list of Practionner records. Both copying constructors, and Clone through them, pass the
 * source list through Clone<Practionner> and use an empty list when it is null; the copying
 * constructor needs a non-null other. AddPractionner appends the given reference without copying
 * or checking for duplicates.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PractionnerManager
{
    public PractionnerManager()
    {
        this.Practionners = new List< Practionner >();
    }

    public PractionnerManager( List< Practionner > practionners )
    {
        this.Practionners = practionners != null ? practionners.Clone<Practionner>() as List< Practionner > : new List< Practionner >();
    }

    public PractionnerManager( PractionnerManager other )
    {
        this.Practionners = other.Practionners != null ? other.Practionners.Clone<Practionner>() as List< Practionner > : new List< Practionner >();
    }

    public void AddPractionner( Practionner practionner )
    {
        this.Practionners.Add( practionner );
    }

    public PractionnerManager Clone()
    {
        return new PractionnerManager( this );
    }

    public List< Practionner > Practionners;
};
