/*
 * Saves the data folder as a ZIP archive, either to a given path or to one the user picks in a
 * save dialog, and offers a recursive folder copy that logs failures instead of throwing.
 */
using System.IO;
using UnityEngine;


namespace LorreNix.PatientManagement.Utilities
{
    public static class ExternalSavesManager
    {

        /// <summary>
        /// Compress into a ZIP a specific folder path to another one (with dest as a file path)
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="destination"></param>
        /// <param name="overrideFile"></param>
        public static void SaveDataFolderAsZip(string origin, string destination, bool overrideFile)
        {
            // When overriding, an existing archive is deleted first, since the zip call fails on
            // an existing destination; otherwise the method returns and leaves the file untouched.
            if (File.Exists(destination))
            {
                if (overrideFile)
                    File.Delete(destination);
                else
                    return;
            }

            System.IO.Compression.ZipFile.CreateFromDirectory(origin, destination);
        }

        public static void SaveDataFolderAsZip()
        {
            // The suggested file name carries today's date as year_month_day; an empty path skips
            // the save, and any other path overwrites an existing file.
            string filePath = SFB.StandaloneFileBrowser.SaveFilePanel("Save data as...", string.Empty,
                "DataSave_" + System.DateTime.Now.ToString("yyyy_MM_dd") + ".zip", "zip");
            if (!string.IsNullOrEmpty(filePath))
                SaveDataFolderAsZip(Interface.InterfaceManager.singleton.sceneScript.GPDataFolderPath, filePath, true);
        }

        private static void CopyDirectory(DirectoryInfo from, DirectoryInfo to)
        {
            if (from == null || to == null)
                return;


            if (!Directory.Exists(to.FullName))
                Directory.CreateDirectory(to.FullName);

            FileInfo[] files = from.GetFiles();

            foreach(FileInfo file in files)
            {
                try
                {
                    // File.Copy without overwrite throws when the target exists; each failure is
                    // logged and the loop goes on with the next file.
                    File.Copy(file.FullName, to.FullName+"/"+file.Name);
                }
                catch(System.Exception ex)
                {
                    Debug.LogWarning("Can't copy file " + file.FullName + " to " + to.FullName +" : "+ex.Message);
                }
            }

            DirectoryInfo[] directories = from.GetDirectories();
            foreach(var dir in directories)
            {
                // Each subfolder is created and copied recursively; a failure that escapes one
                // subfolder is logged and the remaining subfolders are still copied.
                try
                {
                    DirectoryInfo newDir = Directory.CreateDirectory(to + "/" + dir.Name);
                    CopyDirectory(dir, newDir);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning("Can't create dir " + dir.FullName + " to " + to.FullName + " : " + ex.Message);
                }
            }
        }
    }
}
