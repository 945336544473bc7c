/*
 * Places angle markers on a dial in three independent sets, each a list pairing the integer angle
 * with the marker object shown for it. Start must run first: it creates the lists and turns the
 * three scene markers under "Values" into hidden templates. Each Add method clones its set's
 * template, rotates it to the angle, keeps its label upright, tints it from a cycling three-color
 * palette and records it. The Clear methods destroy the markers of one set or of all three.
 */
using System.Collections.Generic;
using UnityEngine;

public class VVSChartModifier : MonoBehaviour
{
    /// <summary>
    /// Per-set palettes of three colors, filled in Start. A marker takes the entry at its set's
    /// current count modulo three.
    /// </summary>
    List<Color> _AveragePaletteColor;
    List<Color> _AverageWithoutMinMaxPaletteColor;
    List<Color> _HeadAnglePaletteColor;

    /// <summary>
    /// Each pair keeps the angle that was added and the marker created for it, in order of
    /// addition. These lists stay null until Start runs.
    /// </summary>
    public List<KeyValuePair<int, GameObject>> AverageValues;
    public List<KeyValuePair<int, GameObject>> AverageWithoutMinMaxValues;
    public List<KeyValuePair<int, GameObject>> HeadAngleValues;
    /// <summary>
    /// Inactive copies made in Start. Every new marker is cloned from one of them and placed under
    /// the same parent.
    /// </summary>
    private GameObject _AverageValueGOTemplate;
    private GameObject _AverageWithoutMinMaxValueGOTemplate;
    private GameObject _HeadAngleValueGOTemplate;
    /// <summary>
    /// Sets where each set's dial counts from: true rotates by 90 - value, false by 180 - value.
    /// Head angle defaults to false.
    /// </summary>
    public bool IsAvgHorizontal = true, IsAvgWithoutMinMaxHorizontal = true, IsHeadAngleHorizontal;

    public void ClearAllValues()
    {
        ClearAverageValues();
        ClearAverageWithoutMinMaxValues();
        ClearHeadAngleValues();
    }

    /// <summary>
    /// Destroys every marker of the set before emptying the list, so no object stays in the scene
    /// once its entry is gone.
    /// </summary>
    public void ClearAverageValues()
    {
        for (int i = 0; i < AverageValues.Count; i++)
        {
            Destroy(AverageValues[i].Value);
        }
        AverageValues.Clear();
    }

    public void ClearAverageWithoutMinMaxValues()
    {
        for (int i = 0; i < AverageWithoutMinMaxValues.Count; i++)
        {
            Destroy(AverageWithoutMinMaxValues[i].Value);
        }
        AverageWithoutMinMaxValues.Clear();
    }

    public void ClearHeadAngleValues()
    {
        for (int i = 0; i < HeadAngleValues.Count; i++)
        {
            Destroy(HeadAngleValues[i].Value);
        }
        HeadAngleValues.Clear();
    }

    public void AddAverageValue(int value)
    {
        // The marker is instantiated on the dial beside its template and placed by its Z rotation.
        KeyValuePair<int, GameObject> kvp = new KeyValuePair<int, GameObject>(value, Instantiate(_AverageValueGOTemplate, _AverageValueGOTemplate.transform.parent));
        // The template is inactive, so each clone must be activated.
        kvp.Value.SetActive(true);

        // Rotation de la ligne pour qu'elle passe où il faut
        kvp.Value.transform.rotation = new Quaternion();
        // A horizontal set turns value 30 into 60 degrees, a vertical one into 150. The rotation
        // is reset first so the angle depends only on value, not on the template's rotation.
        kvp.Value.transform.Rotate(0, 0, ((IsAvgHorizontal ? 90 : 180) - value));

        // Rotation du label pour qu'il ne soit pas à l'envers 
        kvp.Value.transform.Find("Label").gameObject.transform.localRotation = new Quaternion();
        // The label's own rotation is reset, then turned by the marker's angle negated (60 becomes
        // -60), so it stays upright whatever the marker's angle.
        kvp.Value.transform.Find("Label").gameObject.transform.Rotate(0, 0, -((IsAvgHorizontal ? 90 : 180) - value));
        kvp.Value.transform.Find("Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();

        // The count taken before Add picks the color, so markers one to three get palette entries
        // 0, 1 and 2, and the fourth reuses entry 0.
        kvp.Value.GetComponent<UnityEngine.UI.Image>().color = _AveragePaletteColor[AverageValues.Count % _AveragePaletteColor.Count];
        
        AverageValues.Add(kvp);
    }
    /// <summary>
    /// Same steps as AddAverageValue, using this set's own template, orientation flag, palette and
    /// list.
    /// </summary>
    public void AddAverageWithoutMinMaxValue(int value)
    {
        KeyValuePair<int, GameObject> kvp = new KeyValuePair<int, GameObject>(value, Instantiate(_AverageWithoutMinMaxValueGOTemplate, _AverageWithoutMinMaxValueGOTemplate.transform.parent));
        kvp.Value.SetActive(true);

        // Rotation de la ligne pour qu'elle passe où il faut
        kvp.Value.transform.rotation = new Quaternion();
        kvp.Value.transform.Rotate(0, 0, ((IsAvgWithoutMinMaxHorizontal ? 90 : 180) - value));

        // Rotation du label pour qu'il ne soit pas à l'envers 
        kvp.Value.transform.Find("Label").gameObject.transform.localRotation = new Quaternion();
        kvp.Value.transform.Find("Label").gameObject.transform.Rotate(0, 0, -((IsAvgWithoutMinMaxHorizontal ? 90 : 180) - value));
        kvp.Value.transform.Find("Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();

        kvp.Value.GetComponent<UnityEngine.UI.Image>().color = _AverageWithoutMinMaxPaletteColor[AverageWithoutMinMaxValues.Count % _AverageWithoutMinMaxPaletteColor.Count];
        
        AverageWithoutMinMaxValues.Add(kvp);
    }
    /// <summary>
    /// Same steps again for the head angle set.
    /// </summary>
    public void AddHeadAngleValue(int value)
    {
        KeyValuePair<int, GameObject> kvp = new KeyValuePair<int, GameObject>(value, Instantiate(_HeadAngleValueGOTemplate, _HeadAngleValueGOTemplate.transform.parent));
        kvp.Value.SetActive(true);

        // Rotation de la ligne pour qu'elle passe où il faut
        kvp.Value.transform.rotation = new Quaternion();
        kvp.Value.transform.Rotate(0, 0, ((IsHeadAngleHorizontal ? 90 : 180) - value));

        // Rotation du label pour qu'il ne soit pas à l'envers 
        kvp.Value.transform.Find("Label").gameObject.transform.localRotation = new Quaternion();
        kvp.Value.transform.Find("Label").gameObject.transform.Rotate(0, 0, -((IsHeadAngleHorizontal ? 90 : 180) - value));
        kvp.Value.transform.Find("Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = value.ToString();

        kvp.Value.GetComponent<UnityEngine.UI.Image>().color = _HeadAnglePaletteColor[HeadAngleValues.Count % _HeadAnglePaletteColor.Count];

        HeadAngleValues.Add(kvp);
    }

    void Start()
    {
        _AveragePaletteColor = new List<Color>()
        {
            new Color(255, 0, 0, 255),
            new Color(245, 0, 0, 255),
            new Color(235, 0, 0, 255),
        };
        _AverageWithoutMinMaxPaletteColor = new List<Color>()
        {
            new Color(0, 255, 0, 255),
            new Color(0, 245, 0, 255),
            new Color(0, 235, 0, 255),
        };
        _HeadAnglePaletteColor = new List<Color>()
        {
            new Color(0, 0, 255, 255),
            new Color(0, 0, 245, 255),
            new Color(0, 0, 235, 255),
        };
        AverageValues = new List<KeyValuePair<int, GameObject>>();
        AverageWithoutMinMaxValues = new List<KeyValuePair<int, GameObject>>();
        HeadAngleValues = new List<KeyValuePair<int, GameObject>>();

        // Templates are cloned from the scene markers under Values, hidden, and the originals
        // destroyed. The dial therefore starts empty, and later Clear calls never touch the
        // templates.
        _AverageValueGOTemplate = Instantiate(gameObject.transform.Find("Values/Average").gameObject, gameObject.transform.Find("Values"));
        _AverageWithoutMinMaxValueGOTemplate = Instantiate(gameObject.transform.Find("Values/AverageWithoutMinMax").gameObject, gameObject.transform.Find("Values"));
        _HeadAngleValueGOTemplate = Instantiate(gameObject.transform.Find("Values/HeadAngle").gameObject, gameObject.transform.Find("Values"));

        _AverageValueGOTemplate.SetActive(false);
        _AverageWithoutMinMaxValueGOTemplate.SetActive(false);
        _HeadAngleValueGOTemplate.SetActive(false);

        Destroy(gameObject.transform.Find("Values/Average").gameObject);
        Destroy(gameObject.transform.Find("Values/AverageWithoutMinMax").gameObject);
        Destroy(gameObject.transform.Find("Values/HeadAngle").gameObject);
    }
}
