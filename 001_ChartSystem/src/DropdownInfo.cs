using System;
using System.Collections.Generic;

/// <summary>
/// This class contains the two datas contained by a Dropdown list:
/// _ its current selected index,
/// _ its contained options.
/// </summary>
[Serializable]
public class DropdownInfo
{
    #region Variables
    /// <summary>
    /// The index of the dropdown list selected, or -1 if no options are contained.
    /// </summary>
    public int IndexSelected;

    /// <summary>
    /// The options contained in the dropdown list.
    /// </summary>
    public List<string> Options;
    #endregion // Variables

    #region Constructors
    /// <summary>
    /// Default constructor, initialize the class to an empty one.
    /// </summary>
    public DropdownInfo()
    {
        IndexSelected = -1;
        Options = new List<string>();
    }

    /// <summary>
    /// Classic constructor. If the given index is out of range, it will be set to 0.
    /// If the given options is empty, the index will be set to -1.
    /// </summary>
    /// <param name="indexSelected">The index of the selected option.</param>
    /// <param name="options">The list of options name in the dropdown list.</param>
    public DropdownInfo(int indexSelected, List<string> options)
    {
        IndexSelected = indexSelected;
        Options = options != null ? options.Clone() as List<string> : new List<string>();

        // Out-of-range indexes are normalised. Options {"a","b"} with index 5 or -1 gives 0. -1
        // remains only when there are no options.
        if (Options.Count == 0)
            IndexSelected = -1;
        else if (IndexSelected >= Options.Count || IndexSelected < 0)
            IndexSelected = 0;
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="other">Instance to copy.</param>
    public DropdownInfo(DropdownInfo other)
    {
        // The copy applies the same range rule, so a deserialized or edited instance with a bad
        // index comes out corrected.
        IndexSelected = other.IndexSelected;
        Options = other.Options != null ? other.Options.Clone() as List<string> : new List<string>();

        if (Options.Count == 0)
            IndexSelected = -1;
        else if (IndexSelected >= Options.Count || IndexSelected < 0)
            IndexSelected = 0;
    }
    #endregion // Constructors

    #region Cloners
    /// <summary>
    /// Used to clone this instance without heritating from ICloneable.
    /// </summary>
    /// <returns>A clone of this instance.</returns>
    public DropdownInfo Clone()
    {
        return new DropdownInfo(this);
    }
    #endregion // Cloners
}
