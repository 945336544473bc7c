/*
 * Shows the target object only while the logged-in practitioner has the Admin rule, or while no
 * practitioner holds that rule; it re-checks every frame.
 */
using UnityEngine;

public class AdminPanelActivation : MonoBehaviour
{
    public GameObject target;
    private void Start()
    {
        Update();
    }
    private void Update()
    {
        bool currentIsAdmin = Interface.InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner != null && Interface.InterfaceManager.singleton.sceneScript.GPManager.CurrentPractionner.rule == Practionner.Rule.Admin;
        // With no Admin practitioner registered, the target is shown even when nobody is logged
        // in.
        bool noAdminExists = Interface.InterfaceManager.singleton.sceneScript.GPManager.PractionnerManager.Practionners.Find(x => x.rule == Practionner.Rule.Admin) == null;
        target.SetActive(currentIsAdmin || noAdminExists);
    }
}
