/*
 * Tints the Image on the same object with activeColor while the Toggle is on and normalColor while
 * it is off. It does this every LateUpdate and on enable, in edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ToggleColor : MonoBehaviour
{
    Toggle _toggle;
    Image _image;

    public Color normalColor;
    public Color activeColor;

    // Use this for initialization
    void Start()
    {
        _toggle = GetComponent<Toggle>();
        _image = GetComponent<Image>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        _image.color = _toggle.isOn ? activeColor : normalColor;
    }

    void OnEnable()
    {
        // OnEnable can run before Start, so the components are fetched here if they are still
        // missing.
        if (!_toggle)
        {
            _toggle = GetComponent<Toggle>();
        }

        if (!_image)
        {
            _image = GetComponent<Image>();
        }

        _image.color = _toggle.isOn ? activeColor : normalColor;
    }
}
