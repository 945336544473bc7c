using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a chart's legend: one copy of the template under this object per legend item, its
/// "Image" child coloured and its "Text" child labelled.
/// </summary>
public class LegendManager : MonoBehaviour
{
    public GameObject template;

    public void CreateLegend(Graph graph)
    {
        template.SetActive(false);
        foreach (Transform t in transform)
        {
            if (t.gameObject != template)
            {
                Destroy(t.gameObject);
            }
        }

        foreach (LegendItem item in graph.GetLegendItems())
        {
            GameObject go = Instantiate(template, transform);
            go.transform.Find("Image").GetComponent<Image>().color = item.color;
            go.transform.Find("Text").GetComponent<Text>().text = item.name;
            go.SetActive(true);
        }
    }
}
