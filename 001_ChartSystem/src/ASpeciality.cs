/*
 * Holds one speciality name under a random id (a Guid in the 32-digit "N" format) and keeps a JSON
 * copy at Specialities/<Id>.json under the data folder. Creation and Rename both end in Save,
 * which skips an empty name or one already held by another entry of GPManager.specialities. Remove
 * deletes the file if present, then drops the entry from that list.
 */
using System.Collections.Generic;
using System;

public class ASpeciality
{
    public string Id; // id
    public string value;  // name of the speciality

    public ASpeciality()
    {
        Id = Guid.NewGuid().ToString("N");
        this.value = string.Empty;

        Save();
    }

    public ASpeciality(string str)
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
        if (System.IO.File.Exists(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Specialities/" + Id + ".json"))
        {
            System.IO.File.Delete(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Specialities/" + Id + ".json");
        }
        Interface.InterfaceManager.singleton.sceneScript.GPManager.specialities.Remove(this);
    }

    public void Save()
    {
        // A skipped Save writes nothing, so an entry renamed to a taken or empty name keeps its
        // earlier file contents.
        if (this.value == string.Empty || Interface.InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x != this && x.value == this.value) != null)
        {
            return;
        }
        UnityEngine.Debug.Log("Save new Speciality {" + Id+ ";"+value +"}" );
        CommunicationManager.ExportClass(Interface.InterfaceManager.singleton.GPDataFolderPath + "/Specialities/" + Id + ".json"
                , this, true);
    }
}
