/*
 * Builds a one-page PDF report for a patient: practitioner and patient details, the selected
 * sessions and parameters, two logos, and a captured image of the on-screen graph. `SaveReporting`
 * asks for a file path and starts the `CreatePDF` coroutine. `CreatePDF` gathers the text,
 * captures the graph through `ExportScreenShot`, and lays everything out. Text placement works
 * through the shared `positions` list, which holds one vertical cursor per column and moves down
 * after each line. Every image goes through a temporary JPG that is tracked in `tmpFiles` and
 * deleted once the PDF is written. `StartSaveReporting` clears the graph and legend copies left by
 * earlier exports before starting a new one.
 */
using UnityEngine;
using System.Collections;
using sharpPDF;
using sharpPDF.Enumerators;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using System;
using ChartSystem;
using Interface;
using I2.Loc;
using UnityEngine.Events;

public class PDFCreator : MonoBehaviour
{
    public Sprite solviraLogo;

    public string title = "Solvira";
    public string author = "Solvira";
    public string practitionerLogoPath;

    public Vector2 resolutionPortrait = new Vector2(1654, 2339);
    public Vector2 border = new Vector2(100, 100);

    public Vector2 _graphSize;
    public Camera ScreenshotCamera;
    public Canvas ScreenshotCanvas;
    public Transform GraphContainer;
    public Transform currentGraphContainer;
    public Transform LengendContainer;
    public Transform currentLengendContainer;
    [HideInInspector]
    private List<int> positions = new List<int>();
    private RenderTexture _RenderTexture;
    /// <summary>
    /// Temporary image files written during an export; `CreatePDF` deletes them and clears the list
    /// at the end.
    /// </summary>
    private List<string> tmpFiles = new List<string>();

    [HideInInspector]
    public int orientation = 1;
    public bool showNotes = true;
    public string note = string.Empty;

    /// <summary>
    /// Pixel size of the last captured graph, set by `ExportScreenShot` and read by `CreatePDF`
    /// after the capture finishes.
    /// </summary>
    private List<GraphDatas> datas = new List<GraphDatas>();

    public UnityEvent OnExportEnd;

    public IEnumerator CreatePDF(Practionner practitioner, Patient patient, AModule module, List<Session> listSession, List<string> listParameters, string savingPath, bool autoOpen = true)
    {
        // With the default portrait size, orientation 1 gives 2339 x 1654 and a content area of
        // 2139 x 1454 inside the 100 border.
        Vector2 resolution = orientation == 0 ? resolutionPortrait : new Vector2(resolutionPortrait.y, resolutionPortrait.x);
        Vector2 content = new Vector2(resolution.x - border.x * 2, resolution.y - border.y * 2);
        // The graph capture may use at most the full content width and half the content height,
        // for example 2139 x 727 in landscape.
        Vector2 graphSizeMax = new Vector2(content.x, content.y / 2);
        int firstTableDelta = 150;

        // Create table datas
        string zipCode = practitioner.UserInformations.ZipCode.ToString() == "-1" ? string.Empty : practitioner.UserInformations.ZipCode.ToString();
        List<string> practitionerInformationsLeft = new List<string>()
        {
            practitioner.UserInformations.LastName + " " + practitioner.UserInformations.FirstName,
            practitioner.UserInformations.Address,
            zipCode + " " + practitioner.UserInformations.City,
            practitioner.UserInformations.PhoneNumber,
            practitioner.UserInformations.Mail
        };
        ASpeciality speciality = Interface.InterfaceManager.singleton.sceneScript.GPManager.specialities.Find(x => x.Id == practitioner.Specialty);
        if (speciality != null)
        {
            // The speciality goes at index 2, between the address and the zip code/city line.
            practitionerInformationsLeft.Insert(2, speciality.value);
        }

        List<string> solviraInformations = new List<string>()
        {
            "http://www.vendor.example",
        };

        // dateLine, add birth date & patient age
        string dateLine = string.Empty;
        if (patient.BirthDate != null)
        {
            // Age is whole days divided by 365 with integer division, so 10000 days gives 27; the
            // suffix follows the current language.
            dateLine = InterfaceManager.DateToBirthDate(patient.BirthDate.Value) + " (" + (DateTime.Now - patient.BirthDate.Value).Days / 365 + (LocalizationManager.CurrentLanguage == "French" ? " ans)" : " years)");
        }
        List<string> patientInformationsLeft = new List<string>()
        {
            patient.UserInformations.LastName + " " + patient.UserInformations.FirstName, dateLine,
            patient.Gender == Gender.WOMAN ? (LocalizationManager.CurrentLanguage == "French" ? "FEMME" : "WOMAN") : (LocalizationManager.CurrentLanguage == "French" ? "HOMME" : "MAN")
        };
        APathologie pathologie = Interface.InterfaceManager.singleton.sceneScript.GPManager.pathologies.Find(x => x.Id == patient.Pathology);
        if (pathologie != null)
        {
            patientInformationsLeft.Add(pathologie.value);
        }

        List<string> patientInformationsCenter = new List<string>()
        {
            LocalizationManager.CurrentLanguage == "French" ? "Commentaires": "Notes" , note
        };

        string str_session = (LocalizationManager.CurrentLanguage == "French" ? "Séances : " : "Sessions : ") + InterfaceManager.GetModuleName(module);
        List<string> patientInformationsRight1 = new List<string>() { str_session };

        foreach (Session session in listSession)
        {
            // Search director parameter
            AParameter director = session.OutputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find(x => x.IsDirector);
            if (director == null)
            {
                director = session.InputValues.SessionParametersManager.ParameterManager.Parameters.Values.ToList().Find(x => x.IsDirector);
            }
            string comment = director == null ? string.Empty : " (" + InterfaceManager.GetStringFromParameter(director) + ")";
            // A trailing " :" is added only when the session's comment lines follow below it.
            patientInformationsRight1.Add(" - " + InterfaceManager.DateToString(session.EndDate.Value) + comment + (showNotes && session.Comment != string.Empty ? " :" : string.Empty));
            if (showNotes && session.Comment != string.Empty)
            {
                // The wrap width is 90% of a quarter of the content width, for example 0.9 * 2139
                // / 4 ≈ 481 text units in landscape.
                string[] split = AutoSplitLongString(session.Comment, (int)(0.9f * content.x / 4), predefinedFont.TIMES, 24);
                foreach (string s in split)
                {
                    patientInformationsRight1.Add("   " + s);
                }
            }
        }

        List<string> patientInformationsRight2 = new List<string>() { LocalizationManager.CurrentLanguage == "French" ? "Paramètres :" : "Parameters :" };
        // With orientation 1 and more than 10 parameters, only the first half goes here; for
        // example 13 parameters put 6 here and 7 in the next list.
        for (int i = 0; i < (orientation == 1 && listParameters.Count > 10 ? listParameters.Count / 2 : listParameters.Count); i++)
        {
            patientInformationsRight2.Add(" - " + listParameters[i]);
        }

        // This list starts with a blank header so its first parameter lines up with the first
        // parameter in the column beside it.
        List<string> patientInformationsRight3 = new List<string>() { LocalizationManager.CurrentLanguage == "French" ? " " : " " };
        for (int i = orientation == 1 && listParameters.Count > 10 ? listParameters.Count / 2 : listParameters.Count; i < listParameters.Count; i++)
        {
            patientInformationsRight3.Add(" - " + listParameters[i]);
        }

        // Clear lists
        positions.Clear();


        pdfDocument document = new pdfDocument(title, author, false);
        pdfPage page = document.addPage((int)resolution.y, (int)resolution.x);
        // Column 0 and column 2 start at the top border, while column 1 starts 32 units lower.
        positions = new List<int>() { (int)(page.height - border.y), (int)(page.height - border.y) - 32, (int)(page.height - border.y) };




        // Image
        string tmpFileName = "tmp_screenshot_" + DateTime.Now.ToString("s").Replace(':', '_') + ".jpg";

        // Wait FrameEnd
        yield return new WaitForEndOfFrame();
        // Export screen 
        yield return ExportScreenShot(tmpFileName, graphSizeMax);
        // Wait FrameEnd
        yield return new WaitForEndOfFrame();

        // Read only after `ExportScreenShot` has finished, because that coroutine sets
        // `_graphSize`.
        Vector2 textureSize = _graphSize;
        tmpFiles.Add(tmpFileName);






        practitionerLogoPath = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.logoPath;
        // When the stored path is not found, a version with doubled backslashes collapsed to
        // single ones is tried.
        if (!File.Exists(practitionerLogoPath) && File.Exists(Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.logoPath.Replace("\\\\", "\\")))
        {
            practitionerLogoPath = Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.logoPath.Replace("\\\\", "\\");
        }

        Debug.Log("Practitioner logo : " + practitionerLogoPath + " exist : " + System.IO.File.Exists(practitionerLogoPath) + " " + Interface.InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.logoPath);
        // set size
        int logoHeight = 200;
        if (File.Exists(practitionerLogoPath))
        {
            Vector2 size = GetImageSize(practitionerLogoPath);
            // The logo is 200 units tall, with its width scaled to keep the image's aspect ratio.
            Vector2 practitionerLogoSize = new Vector2(logoHeight * size.x / size.y, logoHeight);
            // Centres the logo on the first third of the content width, moved left by half of
            // `firstTableDelta`, with its top at the top border.
            Vector2 practitionerLogoPosition = new Vector2(content.x / 6 + border.x - (practitionerLogoSize.x / 2) - firstTableDelta / 2, page.height - border.y - practitionerLogoSize.y);
            yield return StartCoroutine(AddImage(page, practitionerLogoPath, (int)practitionerLogoPosition.x, (int)practitionerLogoPosition.y, (int)practitionerLogoSize.x, (int)practitionerLogoSize.y));
            // Moves column 0's cursor below the logo so the practitioner text starts under it.
            positions[0] -= (int)practitionerLogoSize.y;
            Debug.Log("Practitioner logo Added");
        }
        else
        {
            Debug.Log("Can't found practitioner logo");
        }

        for (int i = 0; i < practitionerInformationsLeft.Count; i++)
        {
            // Column 0 of 3 with a width shrunk by 150; the first line (the name) is bold and
            // larger.
            AddTextAutoSplitString(page, border, practitionerInformationsLeft[i], 0, 3, i == 0 ? 32 : 24, predefinedAlignment.ALIGN_RIGHT, i == 0 ? predefinedFont.TIMES_BOLD : predefinedFont.TIMES, new Vector2(0, -firstTableDelta));
        }

        for (int i = 0; i < patientInformationsLeft.Count; i++)
        {
            // The middle column is shifted left by 150 and widened by 300, so it overlaps both
            // neighbours' margins.
            AddTextAutoSplitString(page, border, patientInformationsLeft[i], 1, 3, i == 0 ? 64 : 24, predefinedAlignment.ALIGN_RIGHT, i == 0 ? predefinedFont.TIMES_BOLD : predefinedFont.TIMES, new Vector2(-firstTableDelta, firstTableDelta));
        }

        // The logo keeps a fixed width-to-height ratio at the same 200 height.
        Vector2 logoSize = new Vector2(logoHeight * 1080 / 765, logoHeight);
        Vector2 logoPosition = new Vector2(content.x + border.x - (logoSize.x / 2) - content.x / 6 + firstTableDelta / 2, content.y + border.y - logoSize.y);
        yield return StartCoroutine(AddImage(page, Application.streamingAssetsPath + "/Solvira_Logo.jpg", (int)logoPosition.x, (int)logoPosition.y, (int)logoSize.x, (int)logoSize.y));
        // Moves column 2's cursor below the logo before the text under it is written.
        positions[2] -= (int)logoSize.y;

        for (int i = 0; i < solviraInformations.Count; i++)
        {
            // Shifted right by 150 and narrowed by the same amount so the text stays inside the
            // page border.
            AddTextAutoSplitString(page, border, solviraInformations[i], 2, 3, 24, predefinedAlignment.ALIGN_RIGHT, predefinedFont.TIMES, new Vector2(firstTableDelta, 0));
        }

        // Three columns only when orientation is 1 and the fourth list has nothing but its blank
        // header; otherwise there are four.
        int nbColumn = 3 + (orientation == 1 && patientInformationsRight3.Count <= 1 ? 0 : 1);
        // The added fourth cursor copies column 0's; `NewLine` then moves all cursors to the same
        // height anyway.
        if (nbColumn > 3)
            positions.Add(positions[0]);
        // Moves every column to 96 units below the lowest cursor, so the second block starts below
        // the tallest part of the header.
        NewLine(96);
        for (int i = 0; i < patientInformationsCenter.Count; i++)
        {
            AddTextAutoSplitString(page, border, patientInformationsCenter[i], 0, nbColumn, i == 0 ? 32 : 24, predefinedAlignment.ALIGN_LEFT, i == 0 ? predefinedFont.TIMES_BOLD : predefinedFont.TIMES);
        }
        for (int i = 0; i < patientInformationsRight1.Count; i++)
        {
            AddTextAutoSplitString(page, border, patientInformationsRight1[i], 1, nbColumn, i == 0 ? 32 : 24, predefinedAlignment.ALIGN_LEFT, i == 0 ? predefinedFont.TIMES_BOLD : predefinedFont.TIMES);
        }
        for (int i = 0; i < patientInformationsRight2.Count; i++)
        {
            AddTextAutoSplitString(page, border, patientInformationsRight2[i], 2, nbColumn, i == 0 ? 32 : 24, predefinedAlignment.ALIGN_LEFT, i == 0 ? predefinedFont.TIMES_BOLD : predefinedFont.TIMES);
        }
        if (nbColumn > 3)
        {
            for (int i = 0; i < patientInformationsRight3.Count; i++)
            {
                AddTextAutoSplitString(page, border, patientInformationsRight3[i], 3, nbColumn, i == 0 ? 32 : 24, predefinedAlignment.ALIGN_LEFT, i == 0 ? predefinedFont.TIMES_BOLD : predefinedFont.TIMES);
            }
        }
        // Add image


        int contentY = (int)(Mathf.Min(positions.ToArray()) - border.y);
        // The graph is first fitted to the content width. If that makes it taller than the free
        // space, it is fitted to the height instead; for example 2139 x 727 into 600 gives about
        // 1765 x 600.
        Vector2 newTextureSize1 = new Vector2(content.x, content.x * textureSize.y / textureSize.x);
        Vector2 newTextureSize2 = new Vector2(contentY * textureSize.x / textureSize.y, contentY);
        Vector2 newTextureSize = newTextureSize1.y > contentY ? newTextureSize2 : newTextureSize1;
        Debug.Log("Add image " + tmpFileName + " Border : " + border.x + "x" + border.y + " newTextureSize : " + newTextureSize.x + "x" + newTextureSize.y);
        // Centred horizontally and placed on the bottom border.
        yield return StartCoroutine(AddImage(page, tmpFileName, (int)border.x + (int)(content.x - newTextureSize.x) / 2, (int)border.y, (int)newTextureSize.x, (int)newTextureSize.y));




        Debug.Log("Export PDF to " + savingPath);
        try
        {
            document.createPDF(savingPath);
        }
        catch (System.Exception e)
        {
            // A file that could not be written (e.g. still open in a viewer) is not waited for below.
            Debug.LogException(e);
            autoOpen = false;
        }

        // Stays false after a failed write, so the loop below never waits for a file that will not
        // appear.
        if (autoOpen == true)
        {
            // Checks once per frame until the file is present on disk.
            yield return new WaitUntil(() => File.Exists(savingPath));
            try
            {
                // Given a local path, this asks the system to open the file with its default
                // viewer; any exception is ignored.
                Application.OpenURL(savingPath);
            }
            catch (Exception)
            { }
        }

        // Remove temporary files
        foreach (string s in tmpFiles)
        {
            // Deletes both the screenshot and the "tmp_" copies that `AddImage` wrote.
            if (File.Exists(s))
                File.Delete(s);
        }
        tmpFiles.Clear();
        // Listeners are invoked after the temporary files are removed, on both the success and the
        // failed-write paths.
        OnExportEnd.Invoke();
        yield return null;
    }

    private pdfPage NewPage(pdfDocument document, Vector2 resolution)
    {
        // Passes the resolution in the same y-then-x order as the first page in `CreatePDF`.
        return document.addPage((int)resolution.y, (int)resolution.x);
    }

    /// <summary>
    /// Returns lines that each fit `maxLength` in rendered width. Each newline-separated part is
    /// cut in turn. First, characters are removed from the end until the piece plus a hyphen fits.
    /// If a space falls among the last nine characters, the line breaks at that space and the space
    /// is dropped from the rest. Otherwise the line ends with a hyphen and the rest continues from
    /// the next character. Whatever fits is appended as the last line of that part.
    /// </summary>
    private string[] AutoSplitLongString(string text, int maxLength, predefinedFont font, int size)
    {
        string[] split = text.Split(new char[] { '\n' });
        List<string> listSplit = new List<string>();
        foreach (string toSplit in split)
        {
            string rest = toSplit;
            while (GetTextSize(rest, font, size) > maxLength)
            {
                string finalString = rest;

                while (GetTextSize(finalString + "-", font, size) > maxLength)
                {
                    finalString = finalString.Substring(0, finalString.Length - 1);
                }
                bool foundSpace = false;
                if (finalString.LastIndexOf(' ') > finalString.Length - 10)
                {
                    finalString = finalString.Substring(0, finalString.LastIndexOf(' '));
                    foundSpace = true;
                }

                if (foundSpace == true)
                {
                    listSplit.Add(finalString);
                    // The +1 skips the space at which the line was broken.
                    rest = rest.Substring(finalString.Length + 1);
                }
                else
                {
                    listSplit.Add(finalString + "-");
                    rest = rest.Substring(finalString.Length);
                }
            }
            listSplit.Add(rest);
        }
        return listSplit.ToArray();
    }

    /// <summary>
    /// Writes a single unwrapped line as a borderless one-cell table at the column's cursor, then
    /// moves that cursor down by 1.5 times the font size, for example 36 units for size 24.
    /// </summary>
    private void AddText(pdfPage page, Vector2 border, string text, int column, int nbColumn, int size, predefinedAlignment alignement = predefinedAlignment.ALIGN_LEFT, predefinedFont font = predefinedFont.TIMES, Vector2 decalageX = default(Vector2))
    {


        // Adds cursors at the top border for any columns not yet tracked, so `positions[column]`
        // is valid for every column below `nbColumn`.
        while (nbColumn > positions.Count)
        {
            positions.Add((int)(page.height - border.y));
        }
        // The left edge is the column's share of the content width plus `decalageX.x`; for example
        // column 1 of 3 in landscape starts at 100 + 713 = 813.
        int positionX = (int)(border.x + (page.width - border.x * 2) * (column / (float)nbColumn)) + (int)decalageX.x;

        pdfTable table = new pdfTable();
        table.borderSize = 0;
        table.borderColor = new pdfColor(predefinedColor.BLACK);
        table.tableHeaderStyle = new pdfTableRowStyle(font, size, new pdfColor("000000"), new pdfColor("FFFFFF00"));
        table.tableHeader.addColumn(new pdfTableColumn(text, alignement, (int)((page.width - border.x * 2) / nbColumn - (int)decalageX.x + (int)decalageX.y)));

        page.addTable(table, positionX, positions[column]);
        positions[column] -= (int)(size * 1.5f);

    }



    /// <summary>
    /// Writes text wrapped to its column's width, one table per line. It writes the first wrapped
    /// line, lowers the cursor, then calls itself with the remaining lines joined by newlines so
    /// they are wrapped again. The x component of `decalageX` shifts the column's left edge and
    /// takes the same amount off its width; the y component adds width.
    /// </summary>
    private void AddTextAutoSplitString(pdfPage page, Vector2 border, string text, int column, int nbColumn, int size, predefinedAlignment alignement = predefinedAlignment.ALIGN_LEFT, predefinedFont font = predefinedFont.TIMES, Vector2 decalageX = default(Vector2))
    {
        // Leading newlines are removed so each recursive call starts with visible text instead of
        // an empty line.
        while (text != string.Empty && text[0] == '\n')
        {
            text = text.Substring(1);
        }

        while (nbColumn > positions.Count)
        {
            positions.Add((int)(page.height - border.y));
        }
        int positionX = (int)(border.x + (page.width - border.x * 2) * (column / (float)nbColumn)) + (int)decalageX.x;
        // With 3 columns in landscape and a shift of (0, -150), this gives 713 - 0 - 150 = 563
        // units of width.
        int maxSize = (int)((page.width - border.x * 2) / nbColumn - (int)decalageX.x + (int)decalageX.y);

        pdfTable table = new pdfTable();
        table.borderSize = 0;
        table.borderColor = new pdfColor(predefinedColor.BLACK);
        table.tableHeaderStyle = new pdfTableRowStyle(font, size, new pdfColor("000000"), new pdfColor("FFFFFF00"));

        string[] split = AutoSplitLongString(text, maxSize, font, size);

        table.tableHeader.addColumn(new pdfTableColumn(split[0], alignement, maxSize));

        page.addTable(table, positionX, positions[column]);

        positions[column] -= (int)(size * 1.5f);


        if (split.Length > 1)
        {
            // Find rest of the sentence for the next line
            string restOf = string.Join("\n", split, 1, split.Length - 1);
            Debug.Log("Rest '" + restOf + "'");
            AddTextAutoSplitString(page, border, restOf, column, nbColumn, size, alignement, font, decalageX);
        }

    }

    private void NewLine(int space = 24)
    {
        // The lowest cursor marks the bottom of the tallest column, and every column restarts from
        // that point.
        int newLine = Mathf.Min(positions.ToArray());
        for (int i = 0; i < positions.Count; i++)
        {
            positions[i] = newLine - space;
        }
    }

    /// <summary>
    /// Decodes the image, optionally rescales it to the target pixel size, and re-encodes it as a
    /// maximum-quality JPG. The JPG is written as "tmp_" plus the file name without spaces and
    /// recorded for cleanup. The page's image-adding enumerator is returned, built from a file URL,
    /// and callers run it with `StartCoroutine`.
    /// </summary>
    private IEnumerator AddImage(pdfPage page, string filePath, int positionX, int positionY, int width, int height)
    {
        FileInfo file = new FileInfo(filePath);
        byte[] graphData = File.ReadAllBytes(filePath);
        Texture2D graphTmp = new Texture2D(100, 100, TextureFormat.RGB24, false);
        graphTmp.filterMode = FilterMode.Trilinear;
        // `LoadImage` replaces the 100 x 100 placeholder size with the decoded image's own size.
        graphTmp.LoadImage(graphData);
        if (width > 0 && height > 0)
            TextureScale.Bilinear(graphTmp, width, height);
        byte[] jpg = graphTmp.EncodeToJPG(100);
        // The texture is released at once because only the encoded bytes are needed from here on.
        Destroy(graphTmp);

        File.WriteAllBytes("tmp_" + file.Name.Replace(" ", string.Empty), jpg);
        tmpFiles.Add("tmp_" + file.Name.Replace(" ", string.Empty));

        return page.newAddImage("file://" + Application.dataPath + @"\..\" + "tmp_" + file.Name.Replace(" ", string.Empty), positionX, positionY);
    }

    private int GetTextSize(string newText, predefinedFont font, int size)
    {
        // Width of the text as measured by the PDF library for this font and size, in the same
        // units as the column widths.
        return textAdapter.wordWeight(newText, size, font);
    }

    /// <summary>
    /// Returns the pixel size of the image file: (-1, -1) when the file does not exist, and zero
    /// when it cannot be decoded.
    /// </summary>
    private Vector2 GetImageSize(string path)
    {
        if (File.Exists(path))
        {
            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
            // Read at once, as AddImage does: a WWW download is not done before its size is read.
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                return Vector2.zero;
            }
            return new Vector2(texture.width, texture.height);
        }

        return new Vector2(-1, -1);
    }

    /// <summary>
    /// Appends the wrapped lines of `text` to `list`, using the same wrapping as
    /// `AutoSplitLongString`.
    /// </summary>
    private void AddToList(List<string> list, string text, int maxLength, int size = 24, predefinedFont font = predefinedFont.TIMES)
    {
        string[] split = AutoSplitLongString(text, maxLength, font, size);
        foreach (string s in split)
        {
            list.Add(s);
        }
    }

    /// <summary>
    /// Captures the graph into a JPG at `path`. The camera renders into a texture the size of the
    /// screenshot canvas. The live graph container is cloned into `GraphContainer` and stretched to
    /// fill it, and the active legend entries are cloned too. After several frames, the cloned
    /// graphs are redrawn, and after more frames plus one real-time second the pixels are read. The
    /// result is shrunk, never enlarged, to fit `sizeFit`, and its size is stored in `_graphSize`.
    /// The clones stay in the containers until `StartSaveReporting` removes them.
    /// </summary>
    private IEnumerator ExportScreenShot(string path, Vector2 sizeFit)
    {
        int height = (int)ScreenshotCanvas.GetComponent<RectTransform>().rect.height;
        int width = (int)ScreenshotCanvas.GetComponent<RectTransform>().rect.width;


        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        ScreenshotCamera.enabled = true;
        ScreenshotCamera.forceIntoRenderTexture = true;
        ScreenshotCamera.targetTexture = renderTexture;

        GameObject copy = Instantiate(currentGraphContainer.gameObject, GraphContainer);
        // The aspect fitter is turned off so that the anchors set below can stretch the copy over
        // the whole container.
        copy.GetComponent<AspectRatioFitter>().enabled = false;

        RectTransform rectTransform = copy.GetComponent<RectTransform>();
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.sizeDelta = Vector2.zero;
        rectTransform.anchoredPosition = Vector2.zero;

        foreach (Transform child in currentLengendContainer)
        {
            // Only legend entries visible on screen are copied.
            if (child.gameObject.activeSelf == false)
            {
                continue;
            }

            Instantiate(child.gameObject, LengendContainer);
        }

        // Wait FrameEnd
        yield return new WaitForEndOfFrame();

        // Wait re-tracing
        yield return new WaitForEndOfFrame();

        foreach (Transform child in copy.transform)
        {
            if (child.GetComponent<StandardGraph_Base>() == null)
            {
                continue;
            }

            // Each cloned child that has a `StandardGraph_Base` is redrawn at the clone's new size
            // before capture.
            child.GetComponent<StandardGraph_Base>().RefreshGraph();
        }

        // Wait FrameEnd
        yield return new WaitForEndOfFrame();

        // Wait re-tracing
        yield return new WaitForEndOfFrame();

        // The one-second wait uses real time, so it does not depend on the game's time scale.
        yield return new WaitForSecondsRealtime(1);
        yield return new WaitForEndOfFrame();

        ScreenshotCamera.enabled = false;

        Texture2D myTexture2D = new Texture2D(renderTexture.width, renderTexture.height);


        myTexture2D.filterMode = FilterMode.Point;
        myTexture2D.anisoLevel = 8;

        RenderTexture oldRT = RenderTexture.active;
        RenderTexture.active = renderTexture;
        // `ReadPixels` reads from the active render texture, so `renderTexture` is made active
        // first and the previous one is restored afterwards.
        myTexture2D.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), 0, 0);
        myTexture2D.Apply();

        if (sizeFit.x > 0 && sizeFit.y > 0)
        {
            Vector2 difference = new Vector2(sizeFit.x / myTexture2D.width, sizeFit.y / myTexture2D.height);
            // Scaling happens only when the image is larger than the limit in at least one
            // direction, and the smaller ratio is used on both sides to keep the aspect. For
            // example 2800 x 1400 into 2139 x 727 uses 727 / 1400 ≈ 0.519, giving about 1454 x
            // 727.
            if (difference.x < 1 || difference.y < 1)
            {
                TextureScale.Bilinear(myTexture2D, (int)(difference.x < difference.y ? myTexture2D.width * difference.x : myTexture2D.width * difference.y), (int)(difference.x < difference.y ? myTexture2D.height * difference.x : myTexture2D.height * difference.y));
            }
        }
        _graphSize = new Vector2(myTexture2D.width, myTexture2D.height);

        RenderTexture.active = oldRT;

        byte[] bytes = myTexture2D.EncodeToJPG();
        File.WriteAllBytes(path, bytes);

    }

    /// <summary>
    /// Renders `ScreenshotCamera` once, reads `rt` into a texture, and shrinks it to `sizeFit` in
    /// the same way as `ExportScreenShot`. The result is written as a maximum-quality JPG at
    /// `filePath` plus ".jpg", and the final pixel size is returned.
    /// </summary>
    public Vector2 DumpRenderTexture(RenderTexture rt, string filePath, Vector2 sizeFit = default(Vector2))
    {
        Debug.Log("DumpRenderTexture");
        ScreenshotCamera.Render();

        // Remember currently active render texture
        RenderTexture currentActiveRT = RenderTexture.active;

        // Create a new Texture2D and read the RenderTexture image into it
        Texture2D tex = new Texture2D(rt.width, rt.height);
        tex.filterMode = FilterMode.Point;
        tex.anisoLevel = 8;
        RenderTexture.active = rt;
        tex.ReadPixels(new Rect(0f, 0f, rt.width, rt.height), 0, 0);
        tex.Apply();

        if (sizeFit.x > 0 && sizeFit.y > 0)
        {
            Vector2 difference = new Vector2(sizeFit.x / tex.width, sizeFit.y / tex.height);
            if (difference.x < 1 || difference.y < 1)
            {
                TextureScale.Bilinear(tex, (int)(difference.x < difference.y ? tex.width * difference.x : tex.width * difference.y), (int)(difference.x < difference.y ? tex.height * difference.x : tex.height * difference.y));
            }
        }

        // Encode texture into JPG
        byte[] bytes = tex.EncodeToJPG(100);

        File.WriteAllBytes(filePath + ".jpg", bytes);

        // Restore previously active render texture
        RenderTexture.active = currentActiveRT;
        Debug.Log(tex.width + " - " + tex.height);
        return new Vector2(tex.width, tex.height);
    }

    /// <summary>
    /// Removes the graph and legend copies left by earlier captures, then starts the save flow.
    /// </summary>
    public void StartSaveReporting()
    {
        Debug.Log("Destoy");
        // Loops backwards because each child is detached during the loop, which shifts the indices
        // of the children after it.
        for (int i = GraphContainer.childCount - 1; i >= 0; i--)
        {
            GameObject g = GraphContainer.GetChild(i).gameObject;
            g.SetActive(false);
            // `Destroy` takes effect only at the end of the frame, so the object is detached now
            // so that it no longer counts as a child of the container.
            g.transform.parent = null;
            GameObject.Destroy(g);
        }
        for (int i = LengendContainer.childCount - 1; i >= 0; i--)
        {
            GameObject g = LengendContainer.GetChild(i).gameObject;
            g.SetActive(false);
            g.transform.parent = null;
            GameObject.Destroy(g);
        }

        SaveReporting();
    }

    /// <summary>
    /// Builds a default file name from the patient's name, the module name and the current date.
    /// The date's slashes, backslashes and colons become dashes so the name is a valid file name.
    /// If the save dialog returns a path, the PDF export starts with the current selection.
    /// </summary>
    public void SaveReporting()
    {
        string selectedModuleID = GraphSystemManager.GetSelectedModule().Id;

        List<Session> listSession = new List<Session>();
        List<string> listParameters = GraphSystemManager.GetSelectedParameters();
        foreach (Session session in GraphSystemManager.GetSelectedSessions())
        {
            listSession.Add(session);
        }
        string filename = "Report" + "_" + InterfaceManager.GetGPManager().CurrentPatient.UserInformations.LastName + "_" + InterfaceManager.GetGPManager().CurrentPatient.UserInformations.FirstName + "_" + InterfaceManager.GetModuleName(InterfaceManager.GetGPManager().ModuleManager.Modules.Find(x => x.Id == selectedModuleID)) + "_" + InterfaceManager.DateToString(DateTime.Now).Replace('/', '-').Replace('\\', '-').Replace(':', '-') + ".pdf";


        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Sauvegarder le rapport", null, filename, new SFB.ExtensionFilter[] { new SFB.ExtensionFilter("PDF", "pdf") });
        // An empty string means the dialog was closed without choosing a file, and no export
        // starts.
        if (path != string.Empty)
        {
            StartCoroutine(GetComponent<PDFCreator>().CreatePDF(
                  InterfaceManager.GetGPManager().CurrentPractionner,
                  InterfaceManager.GetGPManager().CurrentPatient,
                  GraphSystemManager.GetSelectedModule(),
                  GraphSystemManager.GetSelectedSessions(),
                  GraphSystemManager.GetSelectedParameters(),
                  path,
                  InterfaceManager.singleton.sceneScript.GPManager.GlobalSettings.automaticFileOpening
              ));
        }
    }
}
