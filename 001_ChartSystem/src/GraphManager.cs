using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches the old chart panel between its charts and hands them the data. graphs is indexed by
/// AModule.GraphType; a type without a chart shows nothing.
/// </summary>
public class GraphManager : MonoBehaviour
{
    public Graph[] graphs = new Graph[0];
    public Dropdown dropdown_types;

    public AModule.GraphType type = AModule.GraphType.UNKNOWN;

    private string[] _categories = new string[0];
    private string[] _groups = new string[0];
    private float[,] _values = new float[0, 0];
    private string[] _suffixes = new string[0];

    /// <summary>
    /// Shows the chart of the given type and draws the last data into it when the type changes.
    /// </summary>
    public void SetType(AModule.GraphType graphType)
    {
        if (graphType == type)
            return;

        type = graphType;
        for (int i = 0; i < graphs.Length; i++)
        {
            if (graphs[i] != null)
            {
                graphs[i].gameObject.SetActive(i == (int)type);
            }
        }

        Graph graph = GetGraph();
        if (graph != null)
        {
            graph.CreateGraph(_categories, _groups, _values, _suffixes);
        }
    }

    /// <summary>
    /// Used when a preset loads: selects the type in the type dropdown too, since the chart
    /// panel sets the type from that dropdown every frame. A type the module does not offer is
    /// ignored.
    /// </summary>
    public void ForceType(AModule.GraphType graphType, AModule module)
    {
        if (module == null || !module.GraphTypes.Contains(graphType))
            return;

        if (dropdown_types != null)
        {
            dropdown_types.value = module.GraphTypes.IndexOf(graphType);
        }
        SetType(graphType);
    }

    /// <summary>
    /// values is indexed [group, category]; suffixes has one entry per category.
    /// </summary>
    public void CreateGraph(string[] categories, string[] groups, float[,] values, string[] suffixes)
    {
        _categories = categories;
        _groups = groups;
        _values = values;
        _suffixes = suffixes;

        Graph graph = GetGraph();
        if (graph != null)
        {
            graph.CreateGraph(categories, groups, values, suffixes);
        }
    }

    private Graph GetGraph()
    {
        int index = (int)type;
        return index >= 0 && index < graphs.Length ? graphs[index] : null;
    }
}
