/*
 * Hides the changelog panel once the user has opted out for the current changelog text. On close,
 * if the toggle is on, the text of Resources/info.info is copied into changelog.lock beside the
 * data folder. Start hides the panel when both files have the same non-empty text. Any change to
 * info.info makes them differ, so the panel shows again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;

public class ChangeLogPanel : MonoBehaviour
{
    public Toggle dontShowAgain;

    void Start()
    {
        string logContent     = FindAndReadFile(Application.dataPath + "/Resources/info.info");
        string showLogContent = FindAndReadFile(Application.dataPath + "/../changelog.lock");

        // An empty lock never hides the panel, so it always shows if changelog.lock is missing or
        // blank.
        if (logContent == showLogContent && !string.IsNullOrEmpty(showLogContent))
        {
            this.gameObject.SetActive(false);
        }
    }

    public void OnClickClose ()
    {
        if(dontShowAgain.isOn)
        {
            WriteInFile(Application.dataPath + "/../changelog.lock", FindAndReadFile(Application.dataPath + "/Resources/info.info"));
        }
        this.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// A missing file reads as an empty string instead of throwing.
    /// </summary>
    String FindAndReadFile(string path)
    {
        if (File.Exists(path))
        {
            return File.ReadAllText(path);
        }
        else
        {
            return string.Empty;
        }
    }

    void WriteInFile(string path, string content)
    {
        if (!File.Exists(path))
        {
            FileStream fs = File.Create(path);
            fs.Close();
        }

        // Passing false overwrites the file, so the lock always holds exactly the latest info
        // text.
        StreamWriter writer = new StreamWriter(path, false);
        writer.Write(content);
        writer.Close();
    }
}
