using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// This class handles the serialization and deserialization of the Input and Output Files contained in Assets/Resources/Communication.
/// Can be intanciated by its different constructors, containing any types of Class handled by the CommunicationManager:
/// _ string : the JSON formatted raw data contained in the file
/// _ CommunicationSettings
/// 
/// Before any deserialization, you must create an instance of CommunicationManager: either using a new CommunicationManager(), or
/// by getting the already loaded instance in the GameManager thanks to GameManager.singleton.communicationManager.
/// </summary>
[Serializable]
public class CommunicationManager : ScriptableObject
{
    #region Variables
    /// <summary>
    /// Content of the Input File in a formated CommunicationSettings Class
    /// </summary>
    public CommunicationSettings InputSettings;

    /// <summary>
    /// Content of the Output File in a formated CommunicationSettings Class
    /// </summary>
    public CommunicationSettings OutputSettings;

    /// <summary>
    /// Determine wether the JSON files are written un JSON formatted text.
    /// By default, the JSON are not formatted for:
    /// _ easier loading for softwares,
    /// _ avoid uneasy reading of sensible information.
    /// For test purpose, will be useful to switch to true to have a beautify JSON.
    /// </summary>
    public bool DebugMode;

    /// <summary>
    /// Password handed to EncryptionHelper for every encrypt and decrypt call in this class. It is
    /// static and shared by all instances, so a file only reads back while this holds the value it
    /// was written with.
    /// </summary>
    public static string _KeySalt = "KEY_SALT_PLACEHOLDER";

    /// <summary>
    /// Encrypt files?
    /// </summary>
    public static bool encryptedFiles = true;
    #endregion // Variables

    #region Constructors
    /// <summary>
    /// Default constructor, initialize all its content variables to null.
    /// It's the developper responsability to assign values to them.
    /// </summary>
    public CommunicationManager()
    {
        Init();
    }

    /// <summary>
    /// Constructor which initializing its input settings with the given raw data (JSON formatted).
    /// It will automatically try to parse the input file to set its input settings file.
    /// </summary>
    /// <param name="inputSettings">Content of the input file in JSON.</param>
    public CommunicationManager(string inputSettings)
    {
        Init(inputSettings);
    }

    /// <summary>
    /// Clones the given settings, so later edits to the caller's object do not reach this manager.
    /// A null argument leaves InputSettings null.
    /// </summary>
    public CommunicationManager(CommunicationSettings inputSettings)
    {
        Init(inputSettings);
    }

    /// <summary>
    /// Constructor which initializing its settings with the given raw data (JSON formatted).
    /// It will automatically try to parse the input and output files to set its settings files.
    /// </summary>
    /// <param name="inputSettings">Content of the input file in JSON.</param>
    /// <param name="outputSettings">Content of the output file in JSON.</param>
    public CommunicationManager(string inputSettings, string outputSettings)
    {
        Init(inputSettings, outputSettings);
    }

    /// <summary>
    /// Constructor which initializing its input settings with the given raw data (JSON formatted)
    /// and its output settings with the given class.
    /// It will automatically try to parse the input file to set its input settings file.
    /// </summary>
    /// <param name="inputSettings">Content of the input file in JSON.</param>
    /// <param name="outputSettings">Content of the output file in CommunicationSettings class.</param>
    public CommunicationManager(string inputSettings, CommunicationSettings outputSettings)
    {
        Init(inputSettings, outputSettings);
    }

    /// <summary>
    /// Constructor which initializing its settings with the given classes.
    /// </summary>
    /// <param name="inputSettings">The class containing the Input settings of a Communication.</param>
    /// <param name="outputSettings">The class containing the Output settings of a Communication.</param>
    public CommunicationManager(CommunicationSettings inputSettings, CommunicationSettings outputSettings)
    {
        Init(inputSettings, outputSettings);
    }

    /// <summary>
    /// Input is cloned and output is parsed from JSON. The output text is decrypted first when
    /// encryptedFiles is set.
    /// </summary>
    public CommunicationManager(CommunicationSettings inputSettings, string outputSettings)
    {
        Init(inputSettings, outputSettings);
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="other">Instance to copy.</param>
    public CommunicationManager(CommunicationManager other)
    {
        Init(other);
    }
    #endregion // Constructors

    #region Initializers
    /// <summary>
    /// Initialize this instance: use the default constructor.
    /// </summary>
    public void Init()
    {
        InputSettings = null;
        OutputSettings = null;
        DebugMode = false;
    }

    /// <summary>
    /// Initialize this instance: use the first constructor.
    /// </summary>
    public void Init(string inputSettings)
    {
        // Only JsonException is caught here. A FormatException from Base64 decoding or a
        // CryptographicException from Decrypt reaches the caller.
        try
        {
            if(encryptedFiles)
            {
                InputSettings = JsonConvert.DeserializeObject<CommunicationSettings>(EncryptionHelper.Decrypt(inputSettings, _KeySalt));
            }
            else
            {
                InputSettings = JsonConvert.DeserializeObject<CommunicationSettings>(inputSettings);
            }
        }
        catch(JsonException ex)
        {
            // This overload logs whatever DebugMode holds, while DeserializeInputSettings logs
            // only in DebugMode.
            Debug.LogWarning("An error occured while deserializing input settings: " + ex.Message);
            InputSettings = null;
        }

        OutputSettings = null;
        DebugMode = false;
    }

    public void Init(CommunicationSettings inputSettings)
    {
        InputSettings = inputSettings != null ? inputSettings.Clone() : null;
        OutputSettings = null;
        DebugMode = false;
    }

    /// <summary>
    /// Initialize this instance: use the second constructor.
    /// </summary>
    public void Init(string inputSettings, string outputSettings)
    {
        DeserializeInputSettings(inputSettings);
        DeserializeOutputSettings(outputSettings);

        // DebugMode is reset only after both parses. The Deserialize calls above therefore log
        // according to the value held before this call, which is false on a fresh instance.
        DebugMode = false;
    }

    /// <summary>
    /// Initialize this instance: use the third constructor.
    /// </summary>
    public void Init(string inputSettings, CommunicationSettings outputSettings)
    {
        DeserializeInputSettings(inputSettings);
        OutputSettings = outputSettings != null ? outputSettings.Clone() : null;

        DebugMode = false;
    }

    /// <summary>
    /// Initialize this instance: use the fourth constructor.
    /// </summary>
    public void Init(CommunicationSettings inputSettings, CommunicationSettings outputSettings)
    {
        InputSettings = inputSettings != null ? inputSettings.Clone() : null;
        OutputSettings = outputSettings != null ? outputSettings.Clone() : null;

        DebugMode = false;
    }

    public void Init(CommunicationSettings inputSettings, string outputSettings)
    {
        InputSettings = inputSettings != null ? inputSettings.Clone() : null;
        DeserializeOutputSettings(outputSettings);

        DebugMode = false;
    }

    /// <summary>
    /// Initialize this instance: use the copy constructor.
    /// </summary>
    public void Init(CommunicationManager other)
    {
        // other must not be null. This is the only initializer that copies DebugMode instead of
        // resetting it to false.
        InputSettings = other.InputSettings != null ? other.InputSettings.Clone() : null;
        OutputSettings = other.OutputSettings != null ? other.OutputSettings.Clone() : null;
        DebugMode = other.DebugMode;
    }
    #endregion // Initializers

    #region Instanciators
    /// <summary>
    /// ScriptableObject.CreateInstance cannot pass arguments, so each factory here creates the
    /// object first and then calls the matching Init overload.
    /// </summary>
    public static CommunicationManager CreateInstance()
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init();
        return instance;
    }

    public static CommunicationManager CreateInstance(string inputSettings)
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init(inputSettings);
        return instance;
    }

    public static CommunicationManager CreateInstance(CommunicationSettings inputSettings)
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init(inputSettings);
        return instance;
    }

    public static CommunicationManager CreateInstance(string inputSettings, string outputSettings)
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init(inputSettings, outputSettings);
        return instance;
    }

    public static CommunicationManager CreateInstance(string inputSettings, CommunicationSettings outputSettings)
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init(inputSettings, outputSettings);
        return instance;
    }

    public static CommunicationManager CreateInstance(CommunicationSettings inputSettings, CommunicationSettings outputSettings)
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init(inputSettings, outputSettings);
        return instance;
    }

    public static CommunicationManager CreateInstance(CommunicationSettings inputSettings, string outputSettings)
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init(inputSettings, outputSettings);
        return instance;
    }

    public static CommunicationManager CreateInstance(CommunicationManager other)
    {
        CommunicationManager instance = ScriptableObject.CreateInstance<CommunicationManager>();
        instance.Init(other);
        return instance;
    }
    #endregion // Instanciators

    #region File Management
    #region Read/Write files
    /// <summary>
    /// Read either Input or Output file.
    /// </summary>
    /// <param name="filepath">The filepath where the file are stored.</param>
    public static string ReadDataFromFile(string filepath)
    {
        try
        {
            // Reads with code page 1252, the same encoding every write in this class uses, so the
            // text round-trips. On any failure it logs and returns an empty string instead of
            // throwing.
            StreamReader sr = new StreamReader(filepath, System.Text.Encoding.GetEncoding(1252));
            string content = sr.ReadToEnd();
            sr.Close();
            return content;
        }
        catch (Exception ex)
        {
            Debug.Log("ERROR : Can't open file : " + filepath);
            Debug.LogException(ex);
            return string.Empty;
        }
    }
    
    /// <summary>
    /// Serialize the InputSettings and write it into a json file.
    /// </summary>
    /// <param name="filepath">Filepath where to write the input file.</param>
    public string SerializeInputSettings(string filepath)
    {
        // Both forms are built every time, the indented one by re-parsing through JToken, and
        // DebugMode picks which one is used. A null or empty filepath writes nothing but still
        // returns the JSON. With encryption on, the file holds Base64 ciphertext while the
        // returned string is plain JSON.
        string normal = JsonConvert.SerializeObject(InputSettings),
               indent = JToken.Parse(normal).ToString(Formatting.Indented);

        if (DebugMode)
        {
            if(filepath != null && filepath != string.Empty)
            {
                if (encryptedFiles)
                {
                    File.WriteAllText(filepath, EncryptionHelper.Encrypt(indent, _KeySalt), System.Text.Encoding.GetEncoding(1252));
                }
                else
                {
                    File.WriteAllText(filepath, indent, System.Text.Encoding.GetEncoding(1252));
                }
            }
            return indent;
        }
        else
        {
            if (filepath != null && filepath != string.Empty)
            {
                if (encryptedFiles)
                {
                    File.WriteAllText(filepath, EncryptionHelper.Encrypt(normal, _KeySalt), System.Text.Encoding.GetEncoding(1252));
                }
                else
                {
                    File.WriteAllText(filepath, normal, System.Text.Encoding.GetEncoding(1252));
                }
            }
            return normal;
        }
    }

    /// <summary>
    /// Serialize the OutputSettings and write it into a json file.
    /// </summary>
    /// <param name="filepath">Filepath where to write the output file.</param>
    public string SerializeOutputSettings(string filepath)
    {
        // Same rules as SerializeInputSettings, applied to OutputSettings.
        string normal = JsonConvert.SerializeObject(OutputSettings),
               indent = JToken.Parse(normal).ToString(Formatting.Indented);

        if (DebugMode)
        {
            if (filepath != null && filepath != string.Empty)
            {
                if (encryptedFiles)
                {
                    File.WriteAllText(filepath, EncryptionHelper.Encrypt(indent, _KeySalt), System.Text.Encoding.GetEncoding(1252));
                }
                else
                {
                    File.WriteAllText(filepath, indent, System.Text.Encoding.GetEncoding(1252));
                }
            }
            return indent;
        }
        else
        {
            if (filepath != null && filepath != string.Empty)
            {
                if (encryptedFiles)
                {
                    File.WriteAllText(filepath, EncryptionHelper.Encrypt(normal, _KeySalt), System.Text.Encoding.GetEncoding(1252));
                }
                else
                {
                    File.WriteAllText(filepath, normal, System.Text.Encoding.GetEncoding(1252));
                }
            }
            return normal;
        }
    }
    #endregion // Read/Write
    
    #region Deserializing
    /// <summary>
    /// Deserialize a raw data (in JSON) of an input settings into its input settings class.
    /// </summary>
    /// <param name="json">Raw data, in JSON, to deserialize into a class.</param>
    /// <returns>The class containing the content in the given JSON.</returns>
    public CommunicationSettings DeserializeInputSettings(string json)
    {
        // This sets InputSettings as a side effect and also returns it. A JsonException resets it
        // to null, and the warning is logged only in DebugMode. Decryption errors are not caught.
        try
        {
            if(encryptedFiles)
            {
                InputSettings = JsonConvert.DeserializeObject<CommunicationSettings>(EncryptionHelper.Decrypt(json, _KeySalt));
            }
            else
            {
                InputSettings = JsonConvert.DeserializeObject<CommunicationSettings>(json);
            }
        }
        catch (JsonException ex)
        {
            if(DebugMode)
                Debug.LogWarning("An error occured while deserializing input settings: " + ex.Message);
            InputSettings = null;
        }
        return InputSettings;
    }

    /// <summary>
    /// Deserialize a raw data (in JSON) of an output settings into its output settings class.
    /// </summary>
    /// <param name="json">Raw data, in JSON, to deserialize into a class.</param>
    /// <returns>The class containing the content in the given JSON.</returns>
    public CommunicationSettings DeserializeOutputSettings(string json)
    {
        // Same rules as DeserializeInputSettings, applied to OutputSettings.
        try
        {
            if (encryptedFiles)
            {
                OutputSettings = JsonConvert.DeserializeObject<CommunicationSettings>(EncryptionHelper.Decrypt(json, _KeySalt));
            }
            else
            {
                OutputSettings = JsonConvert.DeserializeObject<CommunicationSettings>(json);
            }
        }
        catch (JsonException ex)
        {
            if (DebugMode)
                Debug.LogWarning("An error occured while deserializing output settings: " + ex.Message);
            OutputSettings = null;
        }
        return OutputSettings;
    }
    #endregion // Deserializing
    #endregion // File Management
    
    /// <summary>
    /// A path containing "Input.json" or "Output.json" anywhere is always written as plain JSON,
    /// even with encryption on. For example, "MyInput.json" also stays plain. The returned string
    /// is never encrypted.
    /// </summary>
    public static string ExportClass(string filepath, object obj, bool beautifyJSON = false)
    {
        string json = JsonConvert.SerializeObject(obj),
               beautify = JToken.Parse(json).ToString(Formatting.Indented);

        if(!beautifyJSON)
        {
            if(encryptedFiles && !filepath.Contains("Input.json") && !filepath.Contains("Output.json"))
            {
                File.WriteAllText(filepath, EncryptionHelper.Encrypt(json, _KeySalt), System.Text.Encoding.GetEncoding(1252));
            }
            else
            {
                File.WriteAllText(filepath, json, System.Text.Encoding.GetEncoding(1252));
            }
            return json;
        }
        else
        {
            if (encryptedFiles && !filepath.Contains("Input.json") && !filepath.Contains("Output.json"))
            {
                File.WriteAllText(filepath, EncryptionHelper.Encrypt(beautify, _KeySalt), System.Text.Encoding.GetEncoding(1252));
            }
            else
            {
                File.WriteAllText(filepath, beautify, System.Text.Encoding.GetEncoding(1252));
            }
            return beautify;
        }
    }

    /// <summary>
    /// Uses the same path exclusion as ExportClass, so both sides agree on which files are
    /// encrypted. A read failure arrives here as an empty string. Only a JsonException gives null;
    /// other errors propagate.
    /// </summary>
    public static object ImportClass(string filepath, Type type, bool debugMode = false)
    {
        string fileContent = ReadDataFromFile(filepath);
        try
        {
            object newObject;
            if (encryptedFiles && !filepath.Contains("Input.json") && !filepath.Contains("Output.json"))
            {
                newObject = JsonConvert.DeserializeObject(EncryptionHelper.Decrypt(fileContent, _KeySalt), type);
            }
            else
            { 
                newObject = JsonConvert.DeserializeObject(fileContent, type);
            }
            return newObject;
        }
        catch (JsonException ex)
        {
            if (debugMode)
                Debug.LogWarning("An error occured while deserializing the JSON contained into '" + filepath + "': " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Whether to decrypt is decided by the caller, not by encryptedFiles.
    /// </summary>
    public static object ImportClassFromContent(string json, Type type, bool decrypt = false, bool debugMode = false)
    {
        try
        {
            object newObject;
            if (decrypt)
            {
                newObject = JsonConvert.DeserializeObject(EncryptionHelper.Decrypt(json, _KeySalt), type);
            }
            else
            {
                newObject = JsonConvert.DeserializeObject(json, type);
            }
            return newObject;
        }
        catch (JsonException ex)
        {
            if (debugMode)
                Debug.LogWarning("An error occured while deserializing the JSON:" + ex.Message);
            return null;
        }
    }

    #region Cloners
    /// <summary>
    /// Used to clone this instance without heritating from ICloneable.
    /// </summary>
    /// <returns>A clone of this instance.</returns>
    public CommunicationManager Clone()
    {
        // Goes through CreateInstance, so the copy is a new ScriptableObject with cloned settings
        // and the same DebugMode.
        return CreateInstance(this);
    }
    #endregion // Cloners
}

/// <summary>
/// This class represents the CommunicationSettings Input and Output JSON files.
/// First, it convert JSON in a new CommunicationSettings object, thanks to Newtonsoft library.
/// From the second, you are able to convert :
/// - this object to a JSON if you want to save it
/// </summary>
[Serializable]
public class CommunicationSettings
{
    #region Variables
    /// <summary>
    /// The selected module to load at the final scene (path?).
    /// </summary>
    public string SelectedModule;

    /// <summary>
    /// The path of the patient's file JSON to load.
    /// </summary>
    public string SelectedPatient;

    /// <summary>
    /// Kept per language. EditTemplateData shows and edits the FR fields when the current language
    /// is "French" and the EN fields otherwise.
    /// </summary>
    public string templateNameFR = string.Empty;
    public string templateNameEN = string.Empty;

    public string comment = string.Empty;
    public string commentEN = string.Empty;
    /// <summary>
    /// Settings manager containing all settings thanks to its subparts.
    /// </summary>
    public SettingsManager Settings;
    #endregion // Variables

    #region Constructors
    /// <summary>
    /// Default constructor, initialize the class to an empty one.
    /// </summary>
    public CommunicationSettings()
    {
        SelectedModule = string.Empty;
        SelectedPatient = string.Empty;
        Settings = new SettingsManager();
    }

    /// <summary>
    /// Classic constructor, if not all parameters are specified, will use the default constructor in the settings manager.
    /// </summary>
    /// <param name="selectedModule">The module selected, by default it's an empty string.</param>
    /// <param name="selectedPatient">The patient file selected, by default it's an empty string.</param>
    /// <param name="settings">The settings manager to use, by default it's a newly instanciate one with its default constructor.</param>
    public CommunicationSettings(string selectedModule, string selectedPatient = "", SettingsManager settings = null)
    {
        // Null arguments become empty strings. String.Clone returns the same instance, so the text
        // is shared rather than copied. The template and comment fields keep their empty initial
        // values.
        SelectedModule = selectedModule != null ? selectedModule.Clone() as string : string.Empty;
        SelectedPatient = selectedPatient != null ? selectedPatient.Clone() as string : string.Empty;
        Settings = settings != null ? settings.Clone() : new SettingsManager();
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="other">Instance to copy.</param>
    public CommunicationSettings(CommunicationSettings other)
    {
        // other must not be null. Template names and comments are copied as references, and a null
        // Settings is replaced by a new SettingsManager.
        SelectedModule = other.SelectedModule != null ? other.SelectedModule.Clone() as string : string.Empty;
        SelectedPatient = other.SelectedPatient != null ? other.SelectedPatient.Clone() as string : string.Empty;
        templateNameFR = other.templateNameFR;
        templateNameEN = other.templateNameEN;
        comment = other.comment;
        commentEN = other.commentEN;
        Settings = other.Settings != null ? other.Settings.Clone() : new SettingsManager();
    }
    #endregion // Constructors

    /// <summary>
    /// Used to clone this instance without heritating from ICloneable.
    /// </summary>
    /// <returns>A clone of this instance.</returns>
    public CommunicationSettings Clone()
    {
        return new CommunicationSettings(this);
    }
}
