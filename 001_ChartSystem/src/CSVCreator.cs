using System.Collections;
using UnityEngine;
using System.IO;
using System.Text;
using Interface;

/// <summary>
/// Writes a grid of numbers as CSV, with column names on the first line and the row name first on
/// each later line.
/// </summary>
public class CSVCreator : MonoBehaviour
{
    /// <summary>
    /// A coroutine that creates a csv file and open it at the end of the generation if enabled
    /// </summary>
    /// <param name="savingPath">the path where the csv will be saved</param>
    /// <param name="rows">an array containing the name of the rows in the csv file</param>
    /// <param name="columns">an array containing the name of the columns in the csv file</param>
    /// <param name="values">an tables of the same length and width as the rows and the columns, with the values of each box</param>
    /// <param name="autoOpen">automaticly open the csv if true</param>
    /// <returns></returns>
    public IEnumerator CreateCSV(string savingPath, string[] rows, string[] columns, float[,] values, bool autoOpen = true)
    {
        Debug.Log("Export CSV at : " + savingPath);
        Debug.Log("Raws: " + string.Join("; ", rows));
        Debug.Log("Columns: " + string.Join("; ", columns));
        string valuesArray = string.Empty;
        for (int i = 0; i < rows.Length; i++)
        {
            for (int j = 0; j < columns.Length; j++)
            {
                valuesArray += values[i, j].ToString() + "; ";
            }
        }
        Debug.Log("Values: " + valuesArray);

        // CSVType 0 gives semicolons, which suits locales with a decimal comma; any other value
        // gives commas.
        string delimiter = FindObjectOfType<ExportationManager>().CSVType.value == 0 ? ";" : ",";

        // The first cell is left empty so column names sit above the value columns.
        string csvData = string.Empty + delimiter + string.Join(delimiter, columns);

        for (int i = 0; i < rows.Length; i++)
        {
            csvData += "\n" + rows[i];

            for (int j = 0; j < columns.Length; j++)
            {
                // Values use the current culture's formatting, so with a comma delimiter a decimal
                // comma splits a cell.
                csvData += delimiter + values[i, j];
            }
        }

        try
        {
            // Code page 1252 so accented names open correctly in spreadsheet tools expecting that
            // encoding.
            StreamWriter stream = new StreamWriter(savingPath, false, Encoding.GetEncoding(1252));
            stream.WriteLine(csvData);
            stream.Close();
        }
        catch (System.Exception e)
        {
            try
            {
                // On failure the data is saved next to the data folder under a crash name built
                // from the current patient and time, so the export isn't lost.
                string patientReportName = "Report_" + InterfaceManager.GetGPManager().CurrentPatient.UserInformations.LastName + "_" + InterfaceManager.GetGPManager().CurrentPatient.UserInformations.FirstName + "_" + InterfaceManager.DateToString(System.DateTime.Now).Replace('/', '-').Replace('\\', '-').Replace(':', '-');
                StreamWriter stream = new StreamWriter(Application.dataPath + "\\..\\crash_" + patientReportName + "_" + InterfaceManager.DateToString(System.DateTime.Now).Replace('/', '-').Replace('\\', '-').Replace(':', '-') + "_" + Time.time + ".csv", false);
                stream.WriteLine(csvData);
                stream.Close();
            }
            catch (System.Exception ee)
            {
                Debug.LogException(ee);
            }
            Debug.LogException(e);
            // The file at savingPath was not written, so it is not waited for below.
            autoOpen = false;
        }

        if (autoOpen)
        {
            yield return new WaitUntil(() => File.Exists(savingPath));
            Application.OpenURL(savingPath);
        }

        yield return null;
    }
}
