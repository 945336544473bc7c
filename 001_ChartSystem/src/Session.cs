using System;

/// <summary>
/// One run of a module for a patient, stored as &lt;GPData&gt;/Sessions/&lt;Id&gt;.json: the module,
/// its begin and end dates, the parameters given (InputValues) and the results (OutputValues).
/// Identity is the Id alone, as with the other records.
/// </summary>
[Serializable]
public class Session
{
    public string Id;
    public string PatientID;
    public string SelectedModuleID;
    public DateTime? BeginDate;
    public DateTime? EndDate;
    public string Comment;
    public SettingsManager InputValues;
    public SettingsManager OutputValues;

    /// <summary>
    /// Default constructor: a fresh Id and empty parameter sets.
    /// </summary>
    public Session()
    {
        Id = Guid.NewGuid().ToString("N");
        PatientID = string.Empty;
        SelectedModuleID = string.Empty;
        Comment = string.Empty;
        InputValues = new SettingsManager();
        OutputValues = new SettingsManager();
    }

    /// <summary>
    /// Copies the fields but assigns a new Id, so the copy does not equal the source.
    /// </summary>
    public Session(Session other)
    {
        Id = Guid.NewGuid().ToString("N");
        PatientID = other.PatientID;
        SelectedModuleID = other.SelectedModuleID;
        BeginDate = other.BeginDate;
        EndDate = other.EndDate;
        Comment = other.Comment;
        InputValues = other.InputValues != null ? other.InputValues.Clone() : new SettingsManager();
        OutputValues = other.OutputValues != null ? other.OutputValues.Clone() : new SettingsManager();
    }

    /// <summary>
    /// Keeps the source Id, so the clone equals the source.
    /// </summary>
    public Session Clone()
    {
        Session clone = new Session(this);
        clone.Id = Id;
        return clone;
    }

    public static bool operator ==(Session _this, Session other)
    {
        if (ReferenceEquals(_this, null))
            return ReferenceEquals(other, null);
        return _this.Equals(other);
    }

    public static bool operator !=(Session _this, Session other)
    {
        return !(_this == other);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        return Id == (obj as Session).Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
