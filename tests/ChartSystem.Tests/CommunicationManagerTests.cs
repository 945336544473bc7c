using System;
using System.IO;
using Xunit;

public class CommunicationManagerTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public CommunicationManagerTests()
    {
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        CommunicationManager.encryptedFiles = true;
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// What ExportClass writes, ImportClass reads back; the file holds the JSON itself only when
    /// encryption is off or the file is a module's Input.json or Output.json.
    /// </summary>
    [Theory]
    [InlineData(true, "Patient.json", false)]
    [InlineData(true, "Input.json", true)]
    [InlineData(true, "Output.json", true)]
    [InlineData(false, "Patient.json", true)]
    public void ExportedClassImportsBack(bool encrypted, string fileName, bool plainFile)
    {
        CommunicationManager.encryptedFiles = encrypted;
        string path = Path.Combine(_dir, fileName);
        Patient patient = new Patient();
        patient.UserInformations.LastName = "Lefèvre";
        patient.SessionsID.Add("s1");

        string json = CommunicationManager.ExportClass(path, patient, true);
        Patient read = CommunicationManager.ImportClass(path, typeof(Patient)) as Patient;

        Assert.Equal(plainFile, File.ReadAllText(path, System.Text.Encoding.GetEncoding(1252)) == json);
        Assert.Equal(patient.Id, read.Id);
        Assert.Equal("Lefèvre", read.UserInformations.LastName);
        Assert.Equal(new[] { "s1" }, read.SessionsID);
    }

    /// <summary>
    /// Content that is not JSON imports as null; with encryption on, content that is not encrypted
    /// throws instead (the start skips such files).
    /// </summary>
    [Theory]
    [InlineData(false, null)]
    [InlineData(true, typeof(FormatException))]
    public void UnreadableContent(bool encrypted, Type thrown)
    {
        CommunicationManager.encryptedFiles = encrypted;
        string path = Path.Combine(_dir, "bad.json");
        File.WriteAllText(path, "{ not json");

        object read = null;
        Exception e = Record.Exception(() => read = CommunicationManager.ImportClass(path, typeof(Patient)));

        Assert.Null(read);
        Assert.Equal(thrown, e?.GetType());
    }
}
