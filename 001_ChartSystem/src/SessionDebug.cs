/*
 * On click, reloads the LoadParams scroll view if the choice-graph panel is open. Otherwise it
 * switches the scene to this row's session and module, but only when item, session and module are
 * all set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SessionDebug : MonoBehaviour, IPointerClickHandler
{
    public GameObject item;
    public Session session;
    public AModule module;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Interface.InterfaceManager.singleton.choiceGraphPanel.activeSelf)
        {
            FindObjectOfType<Interface.LoadParams>().LoadScrollView(false);
        }
        else if (item != null && session != null && module != null)
            Interface.InterfaceManager.singleton.sceneScript.OnSessionChange(item, session, module);
    }
}
