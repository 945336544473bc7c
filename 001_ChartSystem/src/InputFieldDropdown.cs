using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An input field with suggestions: the callers fill options, and while the typed text is the
/// start of some options (case-insensitive) but not one of them, one copy of the template under
/// content is shown per such option; clicking one puts it into the field.
/// </summary>
public class InputFieldDropdown : MonoBehaviour
{
    public InputField inputField;
    public List<string> options = new List<string>();

    public Transform content;
    public Button template;

    private string _shownText = null;

    void Update()
    {
        if (content == null || template == null || inputField.text == _shownText)
            return;

        _shownText = inputField.text;
        template.gameObject.SetActive(false);
        foreach (Transform t in content)
        {
            if (t.gameObject != template.gameObject)
            {
                Destroy(t.gameObject);
            }
        }

        if (_shownText == string.Empty || options.Contains(_shownText))
            return;

        foreach (string option in options.FindAll(x => x.StartsWith(_shownText, true, null)))
        {
            Button button = Instantiate(template, content);
            button.GetComponentInChildren<Text>(true).text = option;
            button.onClick.AddListener(() => inputField.text = option);
            button.gameObject.SetActive(true);
        }
    }
}
