/*
 * Collects a bug or feedback report and uploads it as a card with file attachments through the
 * Trello client, or keeps it in a local folder. Opening the form runs ScreenshotAndOpenForm, which
 * captures the screen and stores a Report in _currentReport. Submit fills that report from the
 * form and game state and starts SubmitAsync. SubmitAsync creates the card, uploads each
 * attachment through AttachFilesAsync and calls WriteLocal when something fails. _isSubmitting,
 * set by both SubmitAsync and the resend coroutines, blocks cancelling and resetting the form
 * while it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AeLa.EasyFeedback;
using AeLa.EasyFeedback.APIs;
using AeLa.EasyFeedback.Utility;
using Assets.Scripts.HelperStructs;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bug and feedback form. It captures a screenshot, gathers the save, settings, controls, log and
/// system details, and posts a card with attachments. When StoreLocal is set or the upload fails,
/// it writes the report to a "feedback-" folder instead, and those folders are resent on the next
/// Init that uploads.
/// </summary>
public class UserReportPanel : PopUpComponent
{
    [Tooltip("Include screenshot with reports?")]
    public bool IncludeScreenshot = true;
    public bool IncludeGraphicsInfo = true;
    public bool IncludeSystemInfo = true;

    public ExposedButton SendButton;
    public ExposedButton CancelButton;
    public InfoBox InfoBox;
    public ValueChooser CategoryChooser;
    public TMP_InputField SummaryInputField;
    public TMP_InputField DescriptionInputField;
    public Image ThumbnailViewer;

    [Tooltip("Easy Feedback configuration file")]
    public EFConfig Config;

    private string _screenshotPath;
    private Coroutine _ssCoroutine;
    /// <summary>
    /// Report created when the form opened; Submit fills and sends this one, so
    /// ScreenshotAndOpenForm must have run first.
    /// </summary>
    private Report _currentReport;
    private bool _isSubmitting;
    /// <summary>
    /// Count of resend coroutines still running.
    /// </summary>
    private int _unsentSubmitting;
    /// <summary>
    /// Set while Show(bool) has shrunk the panel; IsShown treats it as shown, so UpdateUi keeps
    /// running.
    /// </summary>
    private bool _hidden = false;

    private Trello _trello;

    /// <summary>
    /// Preselects Feedback and skips the screenshot for this opening only; Show(world, false)
    /// restores the Bug category and IncludeScreenshot on close.
    /// </summary>
    public void ShowFeedbackForm(World world)
    {
        CategoryChooser.SetSelectedValue(EBugCategory.Feedback);
        IncludeScreenshot = false;
        ThumbnailViewer.gameObject.SetActive(false);
        Show(world, true);
    }

    public override void Init(World world)
    {
        InitPopUp(62, PopUpWindowOption.Stackable | PopUpWindowOption.AutoPause | PopUpWindowOption.LockAllKeys);
        base.Init(world);

        CategoryChooser.Init(
            LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Categories"),
            new List<EBugCategory> {
                EBugCategory.Bug,
                EBugCategory.Feedback,
                EBugCategory.GraphicGlitch,
                EBugCategory.PerformanceIssue,
                EBugCategory.Gamepad
        });

        // SubmitAsync re-runs Init with a null world, which skips this setup.
        if (world != null) InfoBox.Init(world);

        SendButton.interactable = false;
        // The object stays active and is hidden by scale instead, because Unity can only start
        // coroutines on an active GameObject, and CheckForUnsentReports starts them below.
        gameObject.SetActive(true);
        Show(false);
        // Show(false) just set _hidden; clearing it lets IsShown report the panel as closed.
        _hidden = false;

        // With StoreLocal set there is no upload client, so saved folders wait for a start that
        // uploads.
        if (!Config.StoreLocal)
        {
            InitTrelloAPI();
            CheckForUnsentReports();
        }
    }

    private void CheckForUnsentReports()
    {
        // Each folder whose full path contains the prefix WriteLocal uses gets its own resend
        // coroutine.
        _unsentSubmitting = 0;
        string[] dirs = Directory.GetDirectories(Application.persistentDataPath);
        try
        {
            foreach (var dir in dirs)
            {
                if(dir.Contains("feedback-"))
                {
                    var files = Directory.GetFiles(dir);
                    _unsentSubmitting++;
                    StartCoroutine(SendUnsentReport(dir, files, new Report()));
                }
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Rebuilds a card from a folder written by WriteLocal. reportMeta.txt supplies the title and
    /// list id, report.txt the card text and screenshot.png the image, and every other file becomes
    /// an attachment. Nothing is uploaded unless both the report text and the title are non-empty.
    /// </summary>
    private IEnumerator SendUnsentReport(string feedbackDirectory, string[] attachments, Report report)
    {
        _isSubmitting = true;
        bool error = false;
        var reportStr = "";
        byte[] screenshot = null;
        string cardName = "";
        string cardDesc = "";
        
        foreach (var att in attachments)
        {
            int lastIndex = att.LastIndexOfAny(new[] { '\\', '/' });
            var name = att.Substring(lastIndex + 1);

            switch (name)
            {
                case "reportMeta.txt":
                    string[] meta = File.ReadAllLines(feedbackDirectory + "/reportMeta.txt");
                    // Lines follow WriteLocal's order: title, list name, list id. The third goes
                    // into the same AddCard argument where SubmitAsync passes report.List.id.
                    cardName = meta[0];
                    string trelloListName = meta[1];
                    cardDesc = meta[2];
                    continue;
                case "report.txt":
                    reportStr = File.ReadAllText(feedbackDirectory + "/report.txt");
                    continue;
                case "screenshot.png":
                    screenshot = File.ReadAllBytes(feedbackDirectory + "/screenshot.png");
                    continue;
            }

            report.AttachFile(name, feedbackDirectory + "/" + name);
        }

        if (!string.IsNullOrEmpty(reportStr) && !string.IsNullOrEmpty(cardName))
        {
            yield return _trello.AddCard(cardName ?? "[no summary]", 
                reportStr ?? "[no detail]", 
                report.Labels,
                cardDesc, 
                success => 
                { 
                    if (!success) error = true; 
                }, screenshot
            );
        
            if (_trello.LastAddCardResponse != null &&
                !_trello.UploadError &&
                !error)
            {
                yield return AttachFilesAsync(report, _trello.LastAddCardResponse.id, success => 
                {
                    if(!success) error = true; 
                });
            }
        }
        

        // The folder is deleted only when neither the client nor this coroutine flagged an error;
        // this check also runs when no upload was attempted above.
        if (!_trello.UploadError && !error)
        {
            try
            {
                Directory.Delete(feedbackDirectory, true);
            }
            catch (IOException e)
            {
                Debug.LogException(e);
            }
        }
        
        // The last resend to finish clears _isSubmitting, which lets UpdateUi cancel and reset
        // again.
        _unsentSubmitting--;
        if (_unsentSubmitting == 0)
        {
            _isSubmitting = false;
        }
    }
    
    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;

        if (SummaryInputField.text != "" && DescriptionInputField.text != "")
        {
            SendButton.interactable = true;
        }
        else
        {
            SendButton.interactable = false;
        }

        CategoryChooser.UpdateUi();
        Navigator.UpdateUI();
        InfoBox.UpdateUi(world);

        if (SendButton.Pressed()) Submit();
        // Cancelling is ignored while _isSubmitting is set.
        if (!_isSubmitting && (CancelButton.Pressed() || UISystem.GetButton(EButton.cancel).ReleasedThisFrame()))
        {
            Show(world, false);
            ClearForm();
        }
        // Closing the status box while it is visible hides the panel. Once the box is also hidden
        // and nothing is submitting, the form is cleared and Init rebuilds the panel, which also
        // retries unsent folders.
        if (InfoBox.WasClosed() && InfoBox.gameObject.activeInHierarchy)
        {
            Show(world, false);
            InfoBox.SetVisibility(false);
        }
        if (InfoBox.WasClosed() && !InfoBox.gameObject.activeInHierarchy && !_isSubmitting)
        {
            InfoBox.SetIsClosed(false);
            ClearForm();
            Init(world);
        }
    }

    private void ClearForm()
    {
        SummaryInputField.text = "";
        DescriptionInputField.text = "";
    }

    public void InitTrelloAPI()
    {
        _trello = new Trello(Config.Token);
    }

    /// <summary>
    /// Shows the sending status with its close button disabled, then runs the upload on the UI root
    /// object rather than on this component.
    /// </summary>
    public void Submit()
    {
        InfoBox.Text.SetLocalizedString(LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Sending"));
        InfoBox.SetVisibility(true);
        InfoBox.CloseButton.interactable = false;

        AddFormValuesToReport(_currentReport);
        Game.SceneReferences.UIRoot.StartCoroutine(SubmitAsync(_currentReport));
    }

    private void AddFormValuesToReport(Report report)
    {
        //-------Custom Fields-------//
        report.Title = SummaryInputField.text;

        string section = "Description";

        // Add the Description section if it doesn't exist
        if (!report.HasSection(section))
        {
            report.AddSection(section, 0);
        }

        report[section].AppendLine(DescriptionInputField.text);

        // The category's list name is matched against the board config; the first equal entry sets
        // the report's list id and name, and with no match the list is left unchanged.
        var trelloBoardName = ToTrelloBoardName((EBugCategory)CategoryChooser.GetSelectedValue());

        for (int i = 0; i < Config.Board.ListNames.Length; i++)
        {
            if (Config.Board.ListNames[i].Equals(trelloBoardName))
            {
                report.List.id = Config.Board.ListIds[i];
                report.List.name = Config.Board.ListNames[i];
                break;
            }
        }
        
        string fileName;

        // Add the save file and settings ini
        try
        {
            // Rename Save File
            fileName = ParseSummary(SummaryInputField.text);

            // The save is written into Temporary, attached from there, and Temporary is deleted at
            // the end of this method. The attachment must hold its data before that deletion.
            // Without a screenshot nothing has made the folder yet.
            Directory.CreateDirectory(Application.persistentDataPath + "/Temporary");
            SaveSystem.Save(SaveFileInformation.GenerateNew(
                Application.persistentDataPath + "/Temporary/",
                fileName,
                "",
                false,
                Game.Data.World.Time.Days,
                Game.Data.World.DifficultyMode, 
                Game.Data.World.Difficulty));
            
            
            if (File.Exists(Application.persistentDataPath + "/Temporary/" + fileName + ".onbu"))
            {
                report.AttachFile(fileName + ".onbu", Application.persistentDataPath + "/Temporary/" + fileName + ".onbu");
            }

            if (File.Exists(Application.persistentDataPath + "/Settings.ini"))
            {
                report.AttachFile("Settings.ini", Application.persistentDataPath + "/Settings.ini");
            }

            if (File.Exists(Application.persistentDataPath + "/controls.json"))
            {
                report.AttachFile("control.json", Application.persistentDataPath + "/controls.json");
            }

            if (File.Exists(Application.persistentDataPath + "/Player.log"))
            {
                File.Copy(Application.persistentDataPath + "/Player.log", Application.persistentDataPath + "/Temporary/Player.log");
                report.AttachFile("log.txt", Application.persistentDataPath + "/Temporary/Player.log");
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
        
        //-------Optional Fields-------//
        if (IncludeGraphicsInfo)
        {
            section = "Additional Info";
            
            // Add the Additional Info section if it doesn't exist
            if (!report.HasSection(section))
            {
                report.AddSection(section, 0);
            }

            // -- GRAPHICS -- //
            try
            {
                report[section].AppendLine("Version: " + Application.version);
                report[section].AppendLine("Difficulty: " + Game.Data.World.DifficultyMode.name);
                report[section].AppendLine("Day Count: " + Game.Data.World.Time.Days);
                // Unscaled time since start-up, so pausing does not shorten it; format g prints
                // 3723 seconds as 1:02:03.
                report[section].AppendLine("Session Duration: " + TimeSpan.FromSeconds(Time.unscaledTime).ToString("g"));
                report[section].AppendLine("Quality Level: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
                report[section].AppendLine("Resolution: " + Screen.width + "x" + Screen.height);
                report[section].AppendLine("Full Screen: " + Screen.fullScreen);
            }
            catch
            {
            }
        }

        if (IncludeSystemInfo)
        {
            section = "System Info";

            // Add the System Info section if it doesn't exist
            if (!report.HasSection(section))
            {
                report.AddSection(section, 0);
            }
            
            // -- SYSTEM -- //
            report["System Info"].AppendLine("OS: " + SystemInfo.operatingSystem);
            report["System Info"].AppendLine("Processor: " + SystemInfo.processorType);
            report["System Info"].AppendLine("Memory: " + SystemInfo.systemMemorySize);
            report["System Info"].AppendLine("Graphics API: " + SystemInfo.graphicsDeviceType);
            report["System Info"].AppendLine("Graphics Processor: " + SystemInfo.graphicsDeviceName);
            report["System Info"].AppendLine("Graphics Memory: " + SystemInfo.graphicsMemorySize);
            report["System Info"].AppendLine("Graphics Vendor: " + SystemInfo.graphicsDeviceVendor);
        }
        
        
        string version = Application.version;
        string os = SystemInfo.operatingSystem;
        string description = DescriptionInputField.text;
        Label[] labels = Config.Board.Labels;
        int labelIndex = -1;

        // Add OS Label
            if (os.Contains("Win"))
            {
                labelIndex = GetLabelIndex("Windows", labels);
                if (labelIndex != -1)
                {
                    report.AddLabel(labels[labelIndex]);
                }
            }
            else if (os.Contains("Mac"))
            {
                labelIndex = GetLabelIndex("Mac", labels);
                if (labelIndex != -1)
                {
                    report.AddLabel(labels[labelIndex]);
                }
            }
            else if (os.Contains("Linux"))
            {
                labelIndex = GetLabelIndex("Linux", labels);
                if (labelIndex != -1)
                {
                    report.AddLabel(labels[labelIndex]);
                }
            }

            // Add Description Keywords found
            if (description.Contains("-dev"))
            {
                labelIndex = GetLabelIndex("dev bug", labels);
                if (labelIndex != -1)
                {
                    report.AddLabel(labels[labelIndex]);
                }
            }
            

            // Add Version Label (Always Last)
            labelIndex = GetLabelIndex("v" + version, labels);
            if (labelIndex != -1)
            {
                report.AddLabel(labels[labelIndex]);
            }
        
        // Deleting Temporary also removes the save, the log copy and any screenshot captured
        // there; Show(world, false) checks the screenshot still exists before deleting it.
        var path = Application.persistentDataPath + "/Temporary";
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }

    /// <summary>
    /// Linear search for the first label with exactly this name; -1 when none matches.
    /// </summary>
    private int GetLabelIndex(string name, Label[] labels)
    {
        int i = 0;
        foreach (Label l in labels)
        {
            if (l.name == name)
            {
                return i;
            }

            i++;
        }

        return -1;
    }

    /// <summary>
    /// Joins every run of word characters, dropping spaces and punctuation. Results longer than 16
    /// characters are cut to 15, while exactly 16 stays whole. Example: Game freezes at night 3
    /// gives Gamefreezesatnight3 (19 characters), cut to Gamefreezesatni. A summary made only of
    /// punctuation gives an empty name.
    /// </summary>
    private string ParseSummary(string name)
    {
        var rgx = new System.Text.RegularExpressions.Regex("[\\w]+");
        var matches = rgx.Matches(name);

        string newName = string.Empty;
        
        foreach (System.Text.RegularExpressions.Match m in matches)
        {
            newName += m.Value;
        }
        
        if (newName.Length > 16)
        {
            return newName.Substring(0, 15);
        }

        return newName;
    }

    /// <summary>
    /// Status switches to sent and the close button is re-enabled before the upload begins, so the
    /// player may close the box while it runs.
    /// </summary>
    private IEnumerator SubmitAsync(Report report)
    {
        bool error = false;
        _isSubmitting = true;
        InfoBox.Text.SetLocalizedString(LocalizationManager.GetTermTranslation("MainScene/UserReportPanel/Sent"));
        InfoBox.CloseButton.interactable = true;

        // Attachments follow only when a card response exists and no error was flagged, since they
        // need the new card's id.
        if (!Config.StoreLocal)
        {
            yield return _trello.AddCard(report.Title ?? "[no summary]", report.ToString() ?? "[no detail]", report.Labels, report.List.id, success =>
            {
                if (!success) error = true;
            }, report.Screenshot);

            if (_trello.LastAddCardResponse != null &&
                !_trello.UploadError &&
                !error)
            {
                yield return AttachFilesAsync(report, _trello.LastAddCardResponse.id, success =>
                {
                    if (!success) error = true;
                });
            }
        }
        else
        {
            Debug.Log(WriteLocal(report));
        }

        // After a failed upload, the report goes to a local folder for a later Init to resend, and
        // the client's exception or error message is logged.
        if (!Config.StoreLocal && (_trello.UploadError | error))
        {
            Debug.Log(WriteLocal(report));
            if (_trello.UploadException != null)
            {
                Debug.LogException(_trello.UploadException);
            }
            else if (_trello.ErrorMessage.Length > 0)
            {
                Debug.LogError(_trello.ErrorMessage);
            }
        }

        // If the box was closed during the upload, UpdateUi skipped its reset because
        // _isSubmitting was set, so the reset happens here instead.
        if (InfoBox.WasClosed())
        {
            InfoBox.SetIsClosed(false);
            ClearForm();
            Init(null);
        }

        _isSubmitting = false;
    }

    /// <summary>
    /// Uploads attachments one at a time. A failure reports false, but the loop continues and true
    /// is reported at the end. The callers' lambdas only ever set their error flag, so that final
    /// true cannot clear an earlier failure.
    /// </summary>
    private IEnumerator AttachFilesAsync(Report report, string cardID, Action<bool> callback)
    {
        bool error = false;

        for (int i = 0; i < report.Attachments.Count; ++i)
        {
            FileAttachment att = report.Attachments[i];

            yield return _trello.AddAttachmentAsync(cardID, success =>
            {
                if (!success) error = true;
            }, att.Data, null, att.Name);

            if (_trello.UploadError || error)
            {
                Debug.LogError("Failed to attach file to report.\nReason: " + _trello.ErrorMessage);
                callback(false);
            }
        }

        callback(true);
    }

    /// <summary>
    /// Writes the report into a new folder named by date and time to the second, including the
    /// three meta lines SendUnsentReport reads back. Nothing is written, and an empty path is
    /// returned, when the title is empty or the local text has 14 characters or fewer.
    /// </summary>
    private string WriteLocal(Report report)
    {
        string localReportPath = "";
        if (report.Title.Length > 0 && report.GetLocalFileText().Length > 14)
        {
            localReportPath = Application.persistentDataPath + "/feedback-" + DateTime.Now.ToString("MMddyyyy-HHmmss");
            
            Directory.CreateDirectory(localReportPath);
            File.WriteAllText(localReportPath + "/report.txt", report.GetLocalFileText());
            File.WriteAllText(localReportPath + "/reportMeta.txt", report.Title + "\n" + report.List.name + "\n" + report.List.id);
            if (report.Screenshot != null)
            {
                File.WriteAllBytes(localReportPath + "/screenshot.png", report.Screenshot);
            }

            for (int i = 0; i < report.Attachments.Count; ++i)
            {
                FileAttachment att = report.Attachments[i];
                File.WriteAllBytes(localReportPath + "/" + att.Name, att.Data);
            }
        }

        return localReportPath;
    }

    /// <summary>
    /// Unity writes the capture to disk some frames later, so the loop below polls each frame until
    /// the file exists before reading it.
    /// </summary>
    private IEnumerator ScreenshotAndOpenForm(World world, Report report)
    {
        if (IncludeScreenshot)
        {
            if (!Directory.Exists(Application.persistentDataPath + "/Temporary"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/Temporary");
            }

            // Capture screenshot to a file
            string filename = "debug-" + DateTime.Now.ToString("MMddyyyy-HHmmss") + ".png";

            _screenshotPath = Path.Combine(Application.persistentDataPath + "/Temporary", filename);

            ScreenCapture.CaptureScreenshot(_screenshotPath);

            // Wait for screenshot to be taken
            while (!File.Exists(_screenshotPath))
            {
                yield return null;
            }

            // Read screenshot from file and attach it, try several times in case of "file in use" exceptions
            Exception exception = null;
            // Up to five reads, 0.1 seconds apart, retry only on IOException; any other exception
            // ends the loop at once.
            for (int i = 0; i < 5; ++i)
            {
                bool tryAgain = false;
                try
                {
                    report.Screenshot = File.ReadAllBytes(_screenshotPath);
                }
                catch (IOException e)
                {
                    Debug.LogErrorFormat("[Easy Feedback] IOException on screenshot read attempt {0}", i + 1);
                    Debug.LogException(e);
                    tryAgain = true;
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("[Easy Feedback] Unexpected error on screenshot read attempt {0}", i + 1);
                    Debug.LogException(e);
                    exception = e;
                }
                
                if (!tryAgain)
                {
                    break;
                }

                yield return new WaitForSeconds(0.1f);
            }

            if (report.Screenshot == null && exception != null)
            {
                Debug.LogError("Failed to capture screenshot.");
            }
        }

        // The form appears only after the capture finishes.
        _currentReport = report;
        base.Show(world, true);
        // LoadImage replaces the 2x2 placeholder size with the size of the decoded image.
        Texture2D screenshot = new Texture2D(2, 2);
        screenshot.LoadImage(report.Screenshot);

        if (screenshot != null)
        {
            SetThumbnailViewer(screenshot);
        }

        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            Navigator.enabled = true;
            Navigator.Init();
        }
    }

    /// <summary>
    /// Hides by scaling to zero rather than deactivating, so the object stays active and its
    /// coroutines keep running.
    /// </summary>
    public override void Show(bool show)
    {
        gameObject.transform.localScale = show ? Vector3.one : Vector3.zero;
        Navigator.enabled = show;

        if (show)
        {
            Navigator.Init();
            _hidden = false;
        }
        else
        {
            _hidden = true;
        }
    }
    
    /// <summary>
    /// &amp;&amp; binds before ||, so the panel counts as shown when the base reports it shown with
    /// non-zero scale, or whenever _hidden is set.
    /// </summary>
    public override bool IsShown() => base.IsShown() && this.gameObject.transform.localScale.magnitude > 0 || _hidden;

    public override void Show(World world, bool show)
    {
        // Shrinking first means a capture started below is taken while the form is at zero scale.
        Show(false);
        
        if(show)
        {
            // Only one capture coroutine runs at a time; further show calls while it runs are
            // ignored.
            if (_ssCoroutine == null)
            {
                _ssCoroutine = StartCoroutine(ScreenshotAndOpenForm(world, new Report()));
            }
        }
        else
        {
            // Stop and clean up coroutines
            if (!Config.StoreLocal && IncludeScreenshot && _ssCoroutine != null)
            {
                StopCoroutine(_ssCoroutine);
            }

            try
            {
                if (File.Exists(_screenshotPath))
                {
                    File.Delete(_screenshotPath);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            _screenshotPath = string.Empty;

            // Clearing the reference lets the next opening start a new capture.
            _ssCoroutine = null;

            // Reset optional fields
            IncludeScreenshot = true;

            CategoryChooser.SetSelectedValue(EBugCategory.Bug);
            ThumbnailViewer.gameObject.SetActive(true);

            base.Show(world, false);
            // Show(false) above set _hidden; clearing it lets IsShown report the panel as closed.
            _hidden = false;
        }
    }

    public void SetThumbnailViewer(Texture2D texture)
    {
        if (texture != null && ThumbnailViewer != null)
        {
            ThumbnailViewer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            ThumbnailViewer.preserveAspect = true;
        }
    }

    public bool IsSubmitting()
    {
        return _isSubmitting;
    }

    /// <summary>
    /// A returned name must equal an entry of Config.Board.ListNames for AddFormValuesToReport to
    /// choose a list.
    /// </summary>
    private string ToTrelloBoardName(EBugCategory category)
    {
        switch(category)
        {
            case EBugCategory.Bug:
                return "Bugs (EF)";
            case EBugCategory.PerformanceIssue:
                return "Performance Issue (EF)";
            case EBugCategory.GraphicGlitch:
                return "Graphic Glitch (EF)";
            case EBugCategory.Feedback:
                return "Feedback (EF)";
            case EBugCategory.Gamepad:
                return "Gamepad Feedback (EF)";
            default:
                return "";
        }
    }
}
