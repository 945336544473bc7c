/*
 * Fills five axis labels with 0 and the quarter points of time, rounded to whole numbers; for a
 * time of 60 they read 0, 15, 30, 45 and 60.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphTimeScale : MonoBehaviour
{
    public float time;
    public Text Min, Q1, Mid, Q3, Max;

    public void OnEnabled()
    {
        Min.text = "0";
        Q1.text = (time / 4f).ToString("F0");
        Mid.text = (time / 2f).ToString("F0");
        Q3.text = (3 * time / 4f).ToString("F0");
        Max.text = time.ToString("F0");
    }
}
