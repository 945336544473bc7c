/*
 * Turns pointer hover and clicks into the OnEnter and OnExit events, with a keep-open flag that
 * holds the open state when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ActiveOnHoverButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UnityEvent OnEnter;
    public UnityEvent OnExit;

    /// <summary>
    /// While true, the pointer leaving no longer raises OnExit; only ForceClose or SpecialButton
    /// clearing it close the element.
    /// </summary>
    private bool _keepOpen;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnClick()
    {
        OnEnter.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_keepOpen)
        {
            OnExit.Invoke();
        }
    }


    public void ForceClose()
    {
        this._keepOpen = false;
        this.OnExit.Invoke();
    }

    /// <summary>
    /// Toggles the hold: a first call pins the open state, and a second releases it and raises
    /// OnExit at once.
    /// </summary>
    public void SpecialButton()
    {
        this._keepOpen = !this._keepOpen;
        if (!this._keepOpen)
        {
            this.OnExit.Invoke();
        }
    }

    public void SpecialButton(bool keepOpen)
    {
        this._keepOpen = keepOpen;
        if (!this._keepOpen)
        {
            this.OnExit.Invoke();
        }
    }

}
