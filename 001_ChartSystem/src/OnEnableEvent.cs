/*
 * Raises the assigned SendOnEnable event each time the component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnEnableEvent : MonoBehaviour
{
    public UnityEvent SendOnEnable;

    void OnEnable()
    {
        SendOnEnable.Invoke();
    }
}
