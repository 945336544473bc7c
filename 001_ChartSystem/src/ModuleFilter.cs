/*
 * Keeps one module's toggle and the shared module filter list in step, adding the module's Id
 * while the toggle is on and removing it while off, each change setting _forceRefreshSessionList.
 * Its image is fully opaque when toggled on or when the filter list is empty, and half transparent
 * otherwise. Hover state is tracked from pointer events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModuleFilter : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public AModule module;
    public GameObject moduleImage;
    private Text text;

    public bool hovered = false;

    void Start()
    {
    }

    void Update()
    {
        // An empty filter list counts as showing every module, so all images stay at full opacity.
        if (moduleImage != null)
            moduleImage.GetComponent<Image>().color = new Color(1, 1, 1, GetComponent<Toggle>().isOn || Interface.InterfaceManager.singleton.sceneScript.GPManager.ModuleIDsFilter.Count == 0 ? 1 : 0.5f);


        if (GetComponent<Toggle>().isOn && !Interface.InterfaceManager.singleton.sceneScript.GPManager.ModuleIDsFilter.Contains(module.Id))
        {
            Interface.InterfaceManager.singleton.sceneScript.GPManager.ModuleIDsFilter.Add(module.Id);
            // Flags the session list for a rebuild only when the list actually changes, not every
            // frame.
            Interface.InterfaceManager.singleton.sceneScript._forceRefreshSessionList = true;
        }

        if (module != null && Interface.InterfaceManager.singleton.sceneScript.GPManager.ModuleIDsFilter != null && !GetComponent<Toggle>().isOn && Interface.InterfaceManager.singleton.sceneScript.GPManager.ModuleIDsFilter.Contains(module.Id))
        {
            Interface.InterfaceManager.singleton.sceneScript.GPManager.ModuleIDsFilter.Remove(module.Id);
            Interface.InterfaceManager.singleton.sceneScript._forceRefreshSessionList = true;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovered = false;
    }
}
