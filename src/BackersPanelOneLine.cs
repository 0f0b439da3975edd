/*
 * Scrolls a single rich-text list of backer names read from backers.txt, keeping only a window of
 * lines in memory. Init measures the intro rects, reads the file and fills the StringBuilder
 * through PopulateText. UpdateUi raises the text by ScrollSpeed in unscaled time. Once it has
 * passed the intro and one line, it drops the top line and either appends the next name or, when
 * names are exhausted, only drops; it closes the panel when nothing is left. _nameLength holds one
 * length per line in sb, so AddLine and RemoveFirstLine must stay paired. Show(false) fades the
 * start screen back and Reset rereads the file.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Scripts.Components.StartScreen;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BackersPanelOneLine : PanelBase
{
    public float ScrollSpeed;
    public Text Backers;
    public RectTransform RectTrans;
    public ExposedButton BackButton;

    public CanvasGroup BackersCanvas;
    public CanvasGroup StartScreenCanvas;

    public List<RectTransform> Rects;
    public RectTransform BackersRect;

    public int OffsetText;
    public int OffsetPos;


    /// <summary>
    /// Lines of backers.txt; _current is the index of the next one to append.
    /// </summary>
    private string[] _backerList;
    private StringBuilder sb;
    private int _current;
    private Vector2 _startPos;
    private float _y;
    /// <summary>
    /// Height of the line that was last added or replaced, 45 for the heading and 25 for names. It
    /// decides how far _y jumps back when the top line is dropped.
    /// </summary>
    private int _lastSize;
    /// <summary>
    /// Character count of each line currently in sb, in order, including tags and line break.
    /// </summary>
    private List<int> _nameLength;
    /// <summary>
    /// Sum of the heights of Rects; line recycling starts only after the text has moved past this
    /// height.
    /// </summary>
    private float _introHeight = 0f;

    public void Init(StartScreenUi startScreenUi)
    {
        _parentUi = startScreenUi;
        // Integer division truncates before negation; for a 1080-pixel screen, 1080 / -150 is -7,
        // so the start y is 7.
        _startPos = new Vector2(0, -(Screen.height / -150));
        _current = 0;
        _y = 0;
        _introHeight = 0;

        foreach (RectTransform rectT in Rects)
        {
            // Adds up the heights of the intro sections so UpdateUi knows where the name list
            // begins.
            _introHeight += rectT.rect.height;
        }

        _nameLength = new List<int>();

        RectTrans.sizeDelta = new Vector2(GameSettings.Instance.ScreenWidth - 100, 0f);
        // The height passed is negative, Screen.height / -100; for 1080 pixels it is -10.8.
        BackersRect.sizeDelta = new Vector2(GameSettings.Instance.ScreenWidth - 100, Screen.height / -100f);

        try
        {
            // Read at run time from under Application.dataPath; a missing file or folder is caught, and
            // then _backerList is left empty.
            _backerList = File.ReadAllLines(Application.dataPath + "/Scripts/Settings/Backers/backers.txt");
        }
        catch (IOException e)
        {
            Debug.LogError(e);
            _backerList = new string[0];
        }

        sb = new StringBuilder();

        PopulateText();
    }

    public override void Init(World world)
    {
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;
        Vector2 rectPos = RectTrans.anchoredPosition;

        // Unscaled time keeps the scroll moving regardless of Time.timeScale.
        _y += ScrollSpeed * Time.unscaledDeltaTime;
        // While the intro is still on its way up, the text only moves and no lines are swapped.
        if (rectPos.y > _introHeight)
        {
            // The builder is empty only after every name has been appended and then removed, which
            // ends the credits.
            if (rectPos.y >= _introHeight + _lastSize + OffsetPos && sb.Length == 0)
            {
                new WaitForSeconds(5f);
                Show(false);
            }
            else if (rectPos.y >= _introHeight + _lastSize + OffsetPos)
            {
                // Moves the text back by one line plus both offsets as its top line is removed.
                // The first removal uses 45, the heading size, and later ones use 25.
                _y -= _lastSize + OffsetPos + OffsetText;
                // While names remain, each removal is paired with an append; afterwards lines are
                // only removed until the builder is empty.
                if (_current < _backerList.Length)
                {
                    DeleteAndAppend();
                }
                else
                {
                    RemoveFirstLine();
                    Backers.text = sb.ToString();
                }
            }
        }

        RectTrans.anchoredPosition = _startPos + new Vector2(0, _y);
        if (BackButton.Pressed())
        {
            Show(false);
        }
    }

    /// <summary>
    /// Rewinds the cursor and scroll amount and rebuilds the text from the file; the rect is
    /// repositioned from _y on the next UpdateUi.
    /// </summary>
    private void Reset()
    {
        _current = 0;
        _y = 0;
        _nameLength = new List<int>();
        try
        {
            _backerList = File.ReadAllLines(Application.dataPath + "/Scripts/Settings/Backers/backers.txt");
        }
        catch (IOException e)
        {
            Debug.LogError(e);
            _backerList = new string[0];
        }

        sb = new StringBuilder();

        PopulateText();
    }

    private void PopulateText()
    {
        // Fills about one screen of lines, one per 20 pixels; a 1080-pixel screen gives 54. i and
        // _current advance together because AddLine increments _current.
        int lineCount = Mathf.CeilToInt(Screen.height / 20f); 
        for (int i = _current; i < lineCount && _current < _backerList.Length; i++)
        {
            // The first pass writes the literal heading "Tier" in place of the file's first line,
            // which is therefore never shown.
            if (_current == 0)
            {
                AddLine("Tier", 45);
                _lastSize = 45;
            }
            else if (_current < _backerList.Length) 
            {   
                AddLine(_backerList[_current], 25);
            }
        }
        Backers.text = sb.ToString();
    }

    /// <summary>
    /// Precondition: _current is below _backerList.Length; UpdateUi checks this before calling.
    /// </summary>
    private void DeleteAndAppend()
    {
        RemoveFirstLine();
        AddLine(_backerList[_current], 25);
        _lastSize = 25;
        Backers.text = sb.ToString();
    }

    private void AddLine(string text, int size)
    {
        // Wraps each line in a rich-text size tag.
        string sizeFront = "<size=" + size + ">";
        string sizeBack = "</size>";

        sb.AppendLine(sizeFront + text + sizeBack);
        // Stores the exact characters appended, tags plus text plus the platform line break, so
        // RemoveFirstLine can cut that line off the front.
        _nameLength.Add(sizeFront.Length + text.Length + sizeBack.Length + System.Environment.NewLine.Length);
        // Every added line advances the cursor, so callers never increment _current themselves.
        _current++;
    }

    private void RemoveFirstLine()
    {
        // An empty builder leaves both sb and _nameLength untouched.
        if (sb.Length > 0)
        {
            // Uses the length stored in AddLine, which includes the platform line break.
            sb.Remove(0, _nameLength[0]);
            _nameLength.RemoveAt(0);
        }
    }

    /// <summary>
    /// The start screen fades over 0.5 seconds with DOTween, but its raycast blocking switches at
    /// once. Hiding also resets, so the next showing starts from the top.
    /// </summary>
    public override void Show(bool show)
    {
        base.Show(show);
        if (show)
        {
            BackersCanvas.alpha = 1f;
            BackersCanvas.blocksRaycasts = true;
            DOTweenModuleUI.DOFade(StartScreenCanvas, 0.0f, 0.5f);
            StartScreenCanvas.blocksRaycasts = false;
        }
        else
        {
            BackersCanvas.alpha = 0f;
            BackersCanvas.blocksRaycasts = false;
            DOTweenModuleUI.DOFade(StartScreenCanvas, 1f, 0.5f);
            StartScreenCanvas.blocksRaycasts = true;
            Reset();
        }
    }
}
