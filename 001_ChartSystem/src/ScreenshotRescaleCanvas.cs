using UnityEngine;
using UnityEngine.UI;

public class ScreenshotRescaleCanvas : MonoBehaviour
{
    public AspectRatioFitter aspect;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Copies the aspect ratio from the first child of the second child every frame. Nothing
        // changes while that container is empty.
        if (transform.GetChild(1).childCount > 0)
            aspect.aspectRatio = transform.GetChild(1).GetChild(0).GetComponent<AspectRatioFitter>().aspectRatio;
    }
}
