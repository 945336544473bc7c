/*
 * Shows a list of toggle items built from a prefab and reports which ones are on, as positions in
 * the order they were added. The option names and the item objects are parallel lists, and every
 * method keeps them in step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class MultipleDropdown : MonoBehaviour {

    public GameObject content;
    public GameObject prefab_item;

    public RectTransform container;

    public List<string> options = new List<string>();
    private List<GameObject> _options = new List<GameObject>();

	// Use this for initialization
	void Start () {
    }

    // Update is called once per frame
    void Update () {
        // Follows the content height but caps it at 150; the width delta becomes 0.
        container.sizeDelta = Vector2.up * Mathf.Min(content.GetComponent<RectTransform>().sizeDelta.y, 150);
    }

    public void ClearOptions()
    {
        Debug.Log("Clear");
        foreach(var go in _options)
        {
            // Destroy is deferred to the end of the frame, so the items may still exist until
            // then.
            Destroy(go);
        }
        content.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        options.Clear();
        _options.Clear();
    }

    public void AddOption(string name)
    {
        Debug.Log("Add Option " + name);
        var go = Instantiate(prefab_item, content.transform);
        go.SetActive(true);
        // The prefab needs a Text on its third child. New items start switched on, so every added
        // option is selected by default.
        go.transform.GetChild(2).GetComponent<Text>().text = name;
        go.name = name;
        go.GetComponent<Toggle>().isOn = true;
        options.Add(name);
        _options.Add(go);
        if (go != null)
            Debug.Log("GO ok " + name);
        else
            Debug.Log("GO fail");
    }

    public void AddOptions(List<string> names)
    {
        foreach (var name in names)
        {
            AddOption(name);
        }
    }

    // Get values of selected items
    public List<int> GetValues()
    {
        List<int> values = new List<int>();
        for (int i = 0; i < _options.Count; i++)
        {
            if (_options[i].GetComponent<Toggle>().isOn)
            {
                values.Add(i);
            }
        }

        return values;
    }

    // Set selected values
    public void SetValues(List<int> values)
    {
        for (int i = 0; i < _options.Count; i++)
        {
            // Turns on exactly the listed indices and turns off all others; indices outside the
            // item range are ignored.
            _options[i].GetComponent<Toggle>().isOn = values.Contains(i);
        }
    }
}
