using System.IO;
using UnityEngine;

public class PrilatoPanel : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The panel stays visible only when Prilato.lock exists in the folder above the data path.
        if (!File.Exists(Application.dataPath + "/../Prilato.lock"))
            gameObject.SetActive(false);
    }
}
