using UnityEngine;

public class SetSibling : MonoBehaviour
{
    public int siblingIndex;

    // Use this for initialization
    void Start()
    {
        // Applied once at Start. Later reordering of siblings is not undone.
        transform.SetSiblingIndex(siblingIndex);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
