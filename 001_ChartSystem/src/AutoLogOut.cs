using System;
using UnityEngine;
using UnityEngine.Events;


/// <summary>
/// Raises OnLogOut once the connected practitioner has pressed no key for maximalInativityDuration
/// minutes.
/// </summary>
public class AutoLogOut : MonoBehaviour
{
    private DateTime lastAction;
    public UnityEvent OnLogOut;
    public int maximalInativityDuration = 60;
    // Start is called before the first frame update
    void Start()
    {
        lastAction = DateTime.Now;
    }

    // Update is called once per frame
    void Update()
    {
        // Only key and mouse button presses count as activity; pointer movement and scrolling do
        // not reset the timer.
        if (Input.anyKeyDown)
        {
            lastAction = DateTime.Now;
        }

        if (Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.automaticLogout && Interface.InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner != null)// if automatic log out is enable and a practionner is connected 
        {
            if ((DateTime.Now - lastAction).TotalMinutes >= maximalInativityDuration) // if user dont do anything during 
            {
                // Fires every frame while the timeout holds, until the practitioner is cleared or
                // a key is pressed.
                OnLogOut.Invoke();
            }
        }
    }
}
