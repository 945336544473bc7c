/*
 * Slides a side panel in and out by animating its horizontal anchors between 0 and 0.25 of the
 * parent's width, and moves the content panel's left anchor along with it. HideOrShowPanel flips
 * the target state and starts a transition. Update counts _transitionTime from 1 down to 0 at 5
 * units per second, which takes about 0.2 seconds, and interpolates the anchors.
 */
using UnityEngine;

public class LeftPanel : MonoBehaviour {

    private RectTransform rect;
    private RectTransform rectContent;
    private float _transitionTime = -1f;
    private bool _isActive = true;
    private bool _isInTransition = false;
    private float _position;
    private float _currentPosition;

    public GameObject panel;
    public GameObject contentpanel;

    void Start()
    {
        rect = panel.GetComponent<RectTransform>();
        rectContent = contentpanel.GetComponent<RectTransform>();
    }

    void Update()
    {
        if (_transitionTime > 0f)
        {
            _transitionTime -= Time.deltaTime * 5f;
        }
        else
            _isInTransition = false;

        if (_isInTransition)
        {
            float from = _position;
            float to = (_isActive) ? 0.25f : 0f;
            // At time 1 the value equals to, and at 0 it equals from; the anchors below use 0.25
            // minus this value. Example: when hiding, from is 0.25 and to is 0, so halfway through
            // (time 0.5) the value is 0.125 and anchorMax is 0.125.
            _currentPosition = from + (to - from) * _transitionTime;
            // On the last frame the time drops below 0, and the clamp keeps the value between from
            // and to.
            _currentPosition = Mathf.Clamp(_currentPosition, Mathf.Min(from, to), Mathf.Max(from, to));
            rect.anchorMin = new Vector2(0.25f - _currentPosition - 0.25f, 0f);
            rect.anchorMax = new Vector2(0.25f - _currentPosition, 1f);
            rectContent.anchorMin = new Vector2(0.25f - _currentPosition, 0f);
        }
        else
        {
             rect.anchorMin = new Vector2(((_isActive) ? 0.25f : 0f) - 0.25f, 0f);
             rect.anchorMax = new Vector2(((_isActive) ? 0.25f : 0f), 1f);
            // The resting edge is recorded so that the next transition starts from it.
            _position = rect.anchorMax.x;
            rectContent.anchorMin = new Vector2(((_isActive) ? 0.25f : 0f), 0f);
        }
    }


    public void HideOrShowPanel()
    {
        // Clicks during a slide are ignored, so a transition is never reversed partway through.
        if (!_isInTransition)
        {
            _isActive = !_isActive;
            _transitionTime = 1f;
            _isInTransition = true;
            _position = rect.anchorMax.x;
        }
    }
}
