/*
 * Turns plain JSON data files into encrypted ones, and supplies the AES helpers that
 * CommunicationManager uses for its encrypted reads and writes. On Awake, Encrypter copies its
 * encryptedFiles flag into the shared static CommunicationManager.encryptedFiles. When
 * encryptAllFilesOnStart is set, a coroutine walks each data folder: it reads the files with that
 * flag off, switches the flag on, and rewrites every object that loaded so ExportClass encrypts
 * it. EncryptionHelper turns text into Windows-1252 bytes, runs them through AES with a key and IV
 * derived from a password, and stores the result as Base64.
 */
using Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Describes one folder to convert: its directory, the search pattern passed to GetFiles, and the
/// type each file deserializes to.
/// </summary>
public class UnencryptedFiles
{
    public string path;
    public string regex;
    public System.Type type;
}

public class Encrypter : MonoBehaviour
{
    public bool encryptAllFilesOnStart;
    
    public bool encryptedFiles = true;

    private void Awake()
    {
        // Awake runs before any Start in the scene, so the shared flag is set before other
        // scripts' Start methods read or write files.
        CommunicationManager.encryptedFiles = encryptedFiles;
    }

    // Start is called before the first frame update
    void Start()
    {
        if(encryptAllFilesOnStart)
            StartCoroutine(EncryptAll());
    }

    IEnumerator EncryptAll()
    {
        // Delays the conversion until the end of the current frame, after that frame's Start calls
        // have run.
        yield return new WaitForEndOfFrame();

        CommunicationManager.encryptedFiles = false;

        string GP_DATA = InterfaceManager.singleton.GPDataFolderPath;

        UnencryptedFiles[] unencryptedFiles = new UnencryptedFiles[]
        {
            new UnencryptedFiles() {path = GP_DATA + "/Doctors", regex = "*.json", type = typeof(Doctor) },
            new UnencryptedFiles() {path = GP_DATA + "/Patients", regex = "*.json", type = typeof(Patient) },
            new UnencryptedFiles() {path = GP_DATA + "/Pathologies", regex = "*.json", type = typeof(APathologie) },
            new UnencryptedFiles() {path = GP_DATA + "/Practionners", regex = "*.json", type = typeof(Practionner) },
            new UnencryptedFiles() {path = GP_DATA + "/Sessions", regex = "*.json", type = typeof(Session) },
            new UnencryptedFiles() {path = GP_DATA + "/Specialities", regex = "*.json", type = typeof(ASpeciality) },
            new UnencryptedFiles() {path = GP_DATA + "/Templates", regex = "*.json", type = typeof(CommunicationSettings) },
        };
        
        foreach (UnencryptedFiles files in unencryptedFiles)
        {
            // With the flag off, ImportClass parses the raw file text; a file that is already
            // encrypted fails to parse and loads as null.
            CommunicationManager.encryptedFiles = false;
            List<object> listObjects = Load(files.type, files.path, files.regex);

            // Names come from a second GetFiles call with the same pattern, so index i pairs a
            // path with its object only while the folder listing stays the same between the two
            // calls.
            List<string> names = LoadNames(files.path, files.regex);

            // Turning the flag back on before writing makes ExportClass encrypt each object it
            // rewrites.
            CommunicationManager.encryptedFiles = true;

            for(int i = 0; i < listObjects.Count; i++)
            { 
                // A file that did not read as plain JSON (already encrypted) is left as it is.
                if (listObjects[i] != null)
                    Write(names[i], listObjects[i]);
            }
        }

        yield return null;
    }

    private List<object> Load(System.Type type, string path, string regex)
    {
        List<object> objects = new List<object>();

        DirectoryInfo dir = new DirectoryInfo(path);
        FileInfo[] filesInfo; 

        filesInfo = dir.GetFiles(regex);
        
        foreach (FileInfo file in filesInfo)
        {
            // With debugMode true, ImportClass logs the JSON error. The null result is still
            // added, so indices stay aligned with LoadNames.
            object obj = CommunicationManager.ImportClass(file.FullName, type,true);
            
            if (obj == null)
                Debug.Log("Can't load " + file.Name);

            objects.Add(obj);
        }

        return objects;
    }

    private List<string> LoadNames(string path, string regex)
    {
        List<string> names = new List<string>();

        DirectoryInfo dir = new DirectoryInfo(path);
        FileInfo[] filesInfo;

        filesInfo = dir.GetFiles(regex);

        foreach (FileInfo file in filesInfo)
        {
            names.Add(file.FullName);
        }

        return names;
    }

    private void Write(string filePath, object o)
    {
        Debug.Log("Write " + filePath);
        // beautify false writes compact JSON; whether it is encrypted depends on the static flag
        // and the path check in ExportClass.
        CommunicationManager.ExportClass(filePath, o, false);
    }
}

public static class EncryptionHelper
{
    public static string Encrypt(string clearText, string encryptionKey)
    {
        // Decrypt uses the same code page, so it recovers the same text; characters outside
        // Windows-1252 are replaced when encoded.
        byte[] clearBytes =
          System.Text.Encoding.GetEncoding(1252).GetBytes(clearText);

        using (System.Security.Cryptography.Aes encryptor = System.Security.Cryptography.Aes.Create())
        {
            // The derived byte stream is read in order: the first 32 bytes become the 256-bit key
            // and the next 16 the IV. Decrypt requests them in the same order, so both sides
            // match.
            System.Security.Cryptography.Rfc2898DeriveBytes pdb = new System.Security.Cryptography.Rfc2898DeriveBytes(encryptionKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);

            using (MemoryStream ms = new MemoryStream())
            {
                using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, encryptor.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    // Closing the CryptoStream writes the final padded block into ms; ms.ToArray
                    // must come after it.
                    cs.Close();
                }
                // Base64 keeps the ciphertext as text, so it can be written with
                // File.WriteAllText.
                clearText = System.Convert.ToBase64String(ms.ToArray());
            }
        }
        return clearText;
    }

    public static string Decrypt(string cipherText, string encryptionKey)
    {
        // Input that is not Base64, such as plain JSON, throws FormatException here, which is not
        // a JsonException.
        byte[] cipherBytes = System.Convert.FromBase64String(cipherText);
        using (System.Security.Cryptography.Aes encryptor = System.Security.Cryptography.Aes.Create())
        {
            System.Security.Cryptography.Rfc2898DeriveBytes pdb = new System.Security.Cryptography.Rfc2898DeriveBytes(encryptionKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
            encryptor.Key = pdb.GetBytes(32);
            encryptor.IV = pdb.GetBytes(16);

            using (MemoryStream ms = new MemoryStream())
            {
                using (System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, encryptor.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    cs.Write(cipherBytes, 0, cipherBytes.Length);
                    // Closing flushes the last block and strips its padding; data encrypted with a
                    // different password fails at this point.
                    cs.Close();
                }
                cipherText = System.Text.Encoding.GetEncoding(1252).GetString(ms.ToArray());
            }
        }
        return cipherText;
    }


}
