/*
 * Builds three cascading filter dropdowns (session type, category, pathology) limited to what the
 * assigned module supports. GetPossibleHashCodes first expands each dot-separated path in
 * module.PathologyHashCodeList into every full five-level path it covers in the ModulePathologies
 * tree. Start then offers, level by level, only the names that begin at least one expanded path
 * under the prefix already chosen, using GetPossibleValues. FillDropdown puts "All" first and,
 * when a level has exactly one candidate, selects and locks it. Only then does Start go one level
 * deeper, so deeper dropdowns stay unfilled whenever a level has zero or several choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ArborescenceSelector : MonoBehaviour
{
    public AModule module;
    /// <summary>
    /// Indexed by level: 0 holds session types, 1 categories of the chosen session type, 2
    /// pathologies of the chosen category; Start reads all three, so at least three entries are
    /// needed.
    /// </summary>
    public Dropdown[] dropdowns;

    /// <summary>
    /// Each deeper prefix adds the locked name plus a dot, so session "S" then category "C" gives
    /// "S.C." for the pathology level, and names are matched only inside the chosen branch.
    /// </summary>
    private void Start()
    {
        List<string> possible_hashCodes = GetPossibleHashCodes();

        List<string> parameters = new List<string>();
        
        string sessionTypeChoice = FillDropdown(dropdowns[0], GetPossibleValues(possible_hashCodes, string.Empty, ModulePathologies.GetSessionTypesNames()));
        if (sessionTypeChoice != string.Empty)
        {
            // sessionTypeChoice was drawn from the same name list, so Find locates the node it was
            // listed from.
            ModulePathologies.SessionType sessionType = ModulePathologies.GetSessionTypes().ToList().Find(x => x.name == sessionTypeChoice);
            string categoryChoice = FillDropdown(dropdowns[1], GetPossibleValues(possible_hashCodes, sessionTypeChoice + ".", sessionType.GetCategoriesNames()));

            if (categoryChoice != string.Empty)
            {
                ModulePathologies.SessionType.Category category = sessionType.GetCategories().ToList().Find(x => x.name == categoryChoice);
                string pathologyChoice = FillDropdown(dropdowns[2], GetPossibleValues(possible_hashCodes, sessionTypeChoice + "." + categoryChoice + ".", category.GetPathologiesNames()));
            }
        }
    }

    /// <summary>
    /// Resolves the segments of each entry against the tree in order and stops at the first that
    /// does not match. It then appends every descendant path below the deepest matched node.
    /// Example: if "S.C" names a session type and one of its categories, each pathology, work and
    /// body region under C yields "S.C.p.w.r", while a fully matched five-part entry is kept as is.
    /// Duplicates from overlapping entries stay in the list, which GetPossibleValues tolerates
    /// because it only tests whether a match exists.
    /// </summary>
    private List<string> GetPossibleHashCodes()
    {
        List<string> hashCodes = new List<string>();

        for (int i = 0; i < module.PathologyHashCodeList.Count; i++)
        {
            string[] splits = module.PathologyHashCodeList[i].Split('.');

            ModulePathologies.SessionType sessionType = splits.Length > 0 ? ModulePathologies.GetSessionTypes().ToList().Find(x => x.name == splits[0]) : null;
            ModulePathologies.SessionType.Category category = splits.Length > 1 && sessionType != null ? sessionType.GetCategories().ToList().Find(x => x.name == splits[1]) : null;
            ModulePathologies.SessionType.Category.Pathology pathology = splits.Length > 2 && category != null ? category.GetPathologies().ToList().Find(x => x.name == splits[2]) : null;
            ModulePathologies.SessionType.Category.Pathology.Work work = splits.Length > 3 && pathology != null ? pathology.GetWorks().ToList().Find(x => x.name == splits[3]) : null;
            ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion bodyRegion = splits.Length > 4 && work != null ? work.GetBodyRegions().ToList().Find(x => x.name == splits[4]) : null;

            // An entry whose first segment names no session type opens the whole tree. This
            // includes an empty string, whose split gives one empty segment.
            if (sessionType == null)
            {
                foreach (ModulePathologies.SessionType child_sessionType in ModulePathologies.GetSessionTypes())
                {
                    foreach (ModulePathologies.SessionType.Category child_category in child_sessionType.GetCategories())
                    {
                        foreach (ModulePathologies.SessionType.Category.Pathology child_pathology in child_category.GetPathologies())
                        {
                            foreach (ModulePathologies.SessionType.Category.Pathology.Work child_work in child_pathology.GetWorks())
                            {
                                foreach (ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion child_bodyRegion in child_work.GetBodyRegions())
                                {
                                    hashCodes.Add(child_sessionType.name + "." + child_category.name + "." + child_pathology.name + "." + child_work.name + "." + child_bodyRegion.name);
                                }
                            }
                        }
                    }
                }
            }
            else if (category == null)
            {
                foreach (ModulePathologies.SessionType.Category child_category in sessionType.GetCategories())
                {
                    foreach (ModulePathologies.SessionType.Category.Pathology child_pathology in child_category.GetPathologies())
                    {
                        foreach (ModulePathologies.SessionType.Category.Pathology.Work child_work in child_pathology.GetWorks())
                        {
                            foreach (ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion child_bodyRegion in child_work.GetBodyRegions())
                            {
                                hashCodes.Add(module.PathologyHashCodeList[i] + "." + child_category.name + "." + child_pathology.name + "." + child_work.name + "." + child_bodyRegion.name);
                            }
                        }
                    }
                }
            }
            else if (pathology == null)
            {
                foreach (ModulePathologies.SessionType.Category.Pathology child_pathology in category.GetPathologies())
                {
                    foreach (ModulePathologies.SessionType.Category.Pathology.Work child_work in child_pathology.GetWorks())
                    {
                        foreach (ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion child_bodyRegion in child_work.GetBodyRegions())
                        {
                            hashCodes.Add(module.PathologyHashCodeList[i] + "." + child_pathology.name + "." + child_work.name + "." + child_bodyRegion.name);
                        }
                    }
                }
            }
            else if (work == null)
            {
                foreach (ModulePathologies.SessionType.Category.Pathology.Work child_work in pathology.GetWorks())
                {
                    foreach (ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion child_bodyRegion in child_work.GetBodyRegions())
                    {
                        hashCodes.Add(module.PathologyHashCodeList[i] + "." + child_work.name + "." + child_bodyRegion.name);
                    }
                }
            }
            else if (bodyRegion == null)
            {
                foreach (ModulePathologies.SessionType.Category.Pathology.Work.BodyRegion child_bodyRegion in work.GetBodyRegions())
                {
                    hashCodes.Add(module.PathologyHashCodeList[i] + "." + child_bodyRegion.name);
                }
            }
            else
            {
                hashCodes.Add(module.PathologyHashCodeList[i]);
            }
        }
        return hashCodes;
    }

    /// <summary>
    /// Keeps each name for which some path starts with prefix plus that name, in the order of
    /// names; an empty hashCodes list yields an empty result.
    /// </summary>
    private List<string> GetPossibleValues(List<string> hashCodes, string prefix, List<string> names)
    {
        List<string> possible_names = new List<string>();

        foreach (var name in names)
        {
            if (hashCodes.Find(x => x.StartsWith(prefix + name)) != null)
            {
                possible_names.Add(name);
            }
        }

        return possible_names;
    }

    /// <summary>
    /// Same filter as the list overload, for callers holding a string array.
    /// </summary>
    private List<string> GetPossibleValues(List<string> hashCodes, string prefix, string[] names)
    {
        List<string> possible_names = new List<string>();

        foreach (var name in names)
        {
            if (hashCodes.Find(x => x.StartsWith(prefix + name)) != null)
            {
                possible_names.Add(name);
            }
        }

        return possible_names;
    }

    private string FillDropdown(Dropdown dropdown, List<string> options)
    {
        // Inserts into the caller's list, so options[1] below is the first real candidate and
        // Count == 2 means exactly one.
        options.Insert(0, "All");

        dropdown.ClearOptions();
        // Shows only the text after the last dot; a name without dots is shown whole.
        dropdown.AddOptions(options.Select(x => x.Split('.')[x.Split('.').Length - 1]).ToList());

        // With one candidate it is chosen and locked. Otherwise "All" stays available, and
        // string.Empty tells Start not to fill the next level.
        if (options.Count == 2)
        {
            dropdown.value = 1;
            dropdown.interactable = false;

            return options[1];
        }
        return string.Empty;
    }
}
