/*
 * Keeps one named pathology under a random 32-hex-digit id and mirrors it as a JSON file named
 * after that id in the Pathologies data folder. Both constructors and Rename end in Save, which
 * writes only a non-empty name that no other entry of GPManager.pathologies already uses. Remove
 * deletes the file and takes the entry out of that list.
 */
using System.Collections.Generic;
using System;

public class APathologie
{
    public string Id; // id
    public string value;  // name of the pathology

    public APathologie()
    {
        Id = Guid.NewGuid().ToString("N");
        this.value = string.Empty;

        Save();
    }

    public APathologie(string str)
    {
        Id = Guid.NewGuid().ToString("N");
        this.value = str;

        Save();
    }

    public void Rename(string str)
    {
        this.value = str;

        Save();
    }

    public void Remove()
    {
        if (System.IO.File.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Pathologies/" + Id + ".json"))
        {
            System.IO.File.Delete(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Pathologies/" + Id + ".json");
        }
        Interface.InterfaceManager.singleton.sceneScript.GPManager.pathologies.Remove(this);
    }

    public void Save()
    {
        // A constructor runs before the object joins the list, so any listed entry with the same
        // name blocks the write, and an empty name is never written.
        if (this.value == string.Empty || Interface.InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x != this && x.value == value) != null)
        {
            return;
        }
        UnityEngine.Debug.Log("Save new Pathologie {" + Id + ";" + value + "}");
        CommunicationManager.ExportClass(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Pathologies/" + Id + ".json"
                , this, true);
    }
}
