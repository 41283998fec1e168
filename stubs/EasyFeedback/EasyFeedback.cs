// Stand-in for Easy Feedback (AeLa.EasyFeedback): the form opens and closes, its fields fill the current report, and a
// submitted report is written to a folder under the working directory (Feedback/); nothing is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace AeLa.EasyFeedback
{
    public class FeedbackForm : MonoBehaviour
    {
        public Report CurrentReport { get; private set; }
        public bool IsOpen { get; private set; }
        /// <summary>Folder of the last submitted report.</summary>
        public string LastSubmittedPath { get; private set; }

        FormField[] Fields => GetComponentsInChildren<FormField>(true);

        public void Show()
        {
            if (IsOpen) return;
            CurrentReport = new Report();
            IsOpen = true;
            foreach (var f in Fields) f.Opened();
        }

        public void Hide()
        {
            if (!IsOpen) return;
            IsOpen = false;
            foreach (var f in Fields) f.Closed();
        }

        public void Toggle() { if (IsOpen) Hide(); else Show(); }

        /// <summary>The fields add to the report, which is written to Feedback/&lt;time&gt;/ (report.txt and attachments); the form closes.</summary>
        public string Submit()
        {
            if (CurrentReport == null) CurrentReport = new Report();
            foreach (var f in Fields) f.Submitted();
            var dir = Path.Combine(Directory.GetCurrentDirectory(), "Feedback", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "report.txt"), CurrentReport.ToString());
            foreach (var a in CurrentReport.Attachments) File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(a.Key)), a.Value);
            Debug.Log("Feedback report written to " + dir);
            LastSubmittedPath = dir;
            Hide();
            return dir;
        }
    }

    public abstract class FormField : MonoBehaviour
    {
        public string SectionTitle;
        public int SortOrder;
        FeedbackForm _form;

        public FeedbackForm Form => _form ? _form : (_form = GetComponentInParent<FeedbackForm>(true));

        protected abstract void FormOpened();
        protected abstract void FormClosed();
        protected abstract void FormSubmitted();

        internal void Opened() => FormOpened();
        internal void Closed() => FormClosed();
        internal void Submitted() => FormSubmitted();
    }

    public class Report
    {
        readonly Dictionary<string, ReportSection> _sections = new Dictionary<string, ReportSection>();
        public readonly Dictionary<string, byte[]> Attachments = new Dictionary<string, byte[]>();

        public ReportSection this[string title] => _sections[title];
        public bool HasSection(string title) => _sections.ContainsKey(title);
        public ReportSection AddSection(string title, int sortOrder = 0) => _sections[title] = new ReportSection(title, sortOrder);
        public void AttachFile(string name, byte[] data) => Attachments[name] = data;

        public override string ToString() =>
            string.Join("\n", _sections.Values.OrderBy(s => s.SortOrder).Select(s => s.ToString()));
    }

    public class ReportSection
    {
        readonly StringBuilder _text = new StringBuilder();
        public string Title { get; }
        public int SortOrder { get; }

        public ReportSection(string title, int sortOrder) { Title = title; SortOrder = sortOrder; }
        public void AppendLine(string line) => _text.AppendLine(line);
        public override string ToString() => "## " + Title + "\n" + _text;
    }
}

namespace AeLa.EasyFeedback.FormInput
{
    /// <summary>An input that toggles the form; Descriptor names its binding.</summary>
    public interface IToggleFormInput
    {
        string Descriptor { get; }
    }
}

namespace AeLa.EasyFeedback.APIs
{
    // The game imports this namespace but uses none of its types.
    internal static class NamespaceAnchor { }
}
