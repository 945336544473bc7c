/*
 * Forwards Unity pointer click, enter and exit events to delegates assigned at runtime, and calls
 * each one with the object stored next to it. Awake installs do-nothing delegates that return 0,
 * along with null parameters, so events that arrive before any assignment have no effect. Each
 * Assign method replaces one delegate and its parameter together, and the handlers discard the int
 * that the delegate returns.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class MouseEventsAction : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    Func<object, int> _DelegateOnPointerClick;
    Func<object, int> _DelegateOnPointerEnter;
    Func<object, int> _DelegateOnPointerExit;

    object _DelegateOnPointerClickParam;
    object _DelegateOnPointerEnterParam;
    object _DelegateOnPointerExitParam;

    void Awake()
    {
        _DelegateOnPointerClick = (obj) => { return 0; };
        _DelegateOnPointerEnter = (obj) => { return 0; };
        _DelegateOnPointerExit = (obj) => { return 0; };

        _DelegateOnPointerClickParam = null;
        _DelegateOnPointerEnterParam = null;
        _DelegateOnPointerExitParam = null;
    }

    /// <summary>
    /// Assigning replaces the earlier delegate for this event instead of adding to it.
    /// </summary>
    public void AssignDelegateOnPointerClick(Func<object, int> delegateOnPointerClick, object param)
    {
        _DelegateOnPointerClick = delegateOnPointerClick;
        _DelegateOnPointerClickParam = param;
    }

    public void AssignDelegateOnPointerEnter(Func<object, int> delegateOnPointerEnter, object param)
    {
        _DelegateOnPointerEnter = delegateOnPointerEnter;
        _DelegateOnPointerEnterParam = param;
    }

    public void AssignDelegateOnPointerExit(Func<object, int> delegateOnPointerExit, object param)
    {
        _DelegateOnPointerExit = delegateOnPointerExit;
        _DelegateOnPointerExitParam = param;
    }

    /// <summary>
    /// The event data is not passed on; the delegate gets only the parameter stored when it was
    /// assigned.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        _DelegateOnPointerClick(_DelegateOnPointerClickParam);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _DelegateOnPointerEnter(_DelegateOnPointerEnterParam);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _DelegateOnPointerExit(_DelegateOnPointerExitParam);
    }
}
