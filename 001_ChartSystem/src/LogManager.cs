/*
 * Appends timestamped lines to a text file under GPDataFolderPath/Logs and deletes old files in
 * that folder. The first Log call in a run creates the folder if needed and a new file, then
 * caches it in logFile. Each call appends one line. RemoveOlds deletes every file there created 30
 * or more days ago.
 */
using System.IO;
using UnityEngine;
using Interface;

public class LogManager : MonoBehaviour
{
    /// <summary>
    /// Stays null if creating the file failed, so the next Log call tries again.
    /// </summary>
    public static FileInfo logFile = null;
    public static void RemoveOlds()
    {
        if (Directory.Exists(InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Logs"))
        {
            var files = Directory.GetFiles(Interface.InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Logs", "*");
            for (int i = files.Length - 1; i >= 0; i--)
            {
                FileInfo fi = new FileInfo(files[i]);

                // Based on creation time: a file created exactly 30 days ago is deleted, one
                // created 29.9 days ago is kept.
                if ((System.DateTime.Now - fi.CreationTime).TotalDays >= 30)
                {
                    File.Delete(files[i]);
                }
            }
        }
    }

    public static void Log(string message)
    {
        if (logFile == null)
        {
            try
            {
                if (!Directory.Exists(InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Logs"))
                {
                    Directory.CreateDirectory(InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Logs");
                }


                var path = InterfaceManager.singleton.sceneScript.GPDataFolderPath + "/Logs/Log_" + System.DateTime.Now.ToString("dd_MM_yyyy_hh_mm_ss") + ".txt";

                FileStream fs = File.Create(path);
                fs.Close();

                logFile = new FileInfo(path);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        // If valid
        if (logFile != null)
        {
            // Opened in append mode and closed on every call, so the file is not held open between
            // messages.
            var sw = new StreamWriter(logFile.FullName, true);
            sw.WriteLine("[" + System.DateTime.Now.ToString() + "] " + message);
            sw.Close();
        }
    }
}
