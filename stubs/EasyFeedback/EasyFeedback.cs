// Stand-in for Easy Feedback (AeLa.EasyFeedback): the report form's configuration, reports and attachments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AeLa.EasyFeedback.APIs;
using UnityEngine;

namespace AeLa.EasyFeedback
{
    [Serializable]
    public class EFBoard
    {
        public string[] ListNames = new string[0];
        public string[] ListIds = new string[0];
        public Label[] Labels = new Label[0];
    }

    public class EFConfig : ScriptableObject
    {
        public string Token;
        public bool StoreLocal;
        public EFBoard Board = new EFBoard();
    }

    public class FileAttachment
    {
        public string Name;
        public byte[] Data;

        public FileAttachment(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }

    public class ReportSection
    {
        public string Title;
        readonly StringBuilder _text = new StringBuilder();

        public ReportSection(string title) => Title = title;
        public void AppendLine(string line) => _text.AppendLine(line);
        public override string ToString() => "## " + Title + "\n" + _text;
    }

    public class Report
    {
        readonly List<ReportSection> _sections = new List<ReportSection>();

        public string Title;
        public List List = new List();
        public List<Label> Labels = new List<Label>();
        public List<FileAttachment> Attachments = new List<FileAttachment>();
        public byte[] Screenshot;

        public ReportSection this[string title] => _sections.FirstOrDefault(s => s.Title == title);
        public bool HasSection(string title) => _sections.Any(s => s.Title == title);

        public void AddSection(string title, int sortOrder)
        {
            if (HasSection(title)) return;
            _sections.Insert(Math.Max(0, Math.Min(sortOrder, _sections.Count)), new ReportSection(title));
        }

        public void AddLabel(Label label)
        {
            if (label != null && !Labels.Contains(label)) Labels.Add(label);
        }

        /// <summary>Reads the file now, so the attachment keeps its data if the file goes away.</summary>
        public void AttachFile(string name, string filePath) => Attachments.Add(new FileAttachment(name, File.ReadAllBytes(filePath)));

        public override string ToString() => string.Join("\n", _sections.Select(s => s.ToString()));

        public string GetLocalFileText()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Title: " + Title);
            sb.AppendLine("List: " + List.name);
            sb.AppendLine("Labels: " + string.Join(", ", Labels.Select(l => l.name)));
            sb.AppendLine();
            sb.Append(ToString());
            return sb.ToString();
        }
    }
}

namespace AeLa.EasyFeedback.APIs
{
    [Serializable]
    public class Label
    {
        public string id;
        public string name;
    }

    [Serializable]
    public class List
    {
        public string id;
        public string name;
    }

    public class Card
    {
        public string id;
        public string name;
        public string desc;
        public string idList;
        public List<string> idLabels = new List<string>();
        public string shortUrl;
    }
}
