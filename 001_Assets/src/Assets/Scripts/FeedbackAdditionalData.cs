/*
 * When the feedback form is submitted, attaches the current save data as ASCII bytes named
 * SaveData.txt. It then appends the application version to this field's report section, creating
 * that section with the field's sort order if it is missing.
 */
using System;
using System.Text;
using AeLa.EasyFeedback;
using Peldedex;

public class FeedbackAdditionalData : FormField
{
    protected override void FormClosed()
    {
    }

    protected override void FormOpened()
    {
    }

    protected override void FormSubmitted()
    {
        byte[] bytes = Encoding.ASCII.GetBytes(SaveData.GetSaveData());
        base.Form.CurrentReport.AttachFile("SaveData.txt", bytes);
        if (!base.Form.CurrentReport.HasSection(SectionTitle))
        {
            base.Form.CurrentReport.AddSection(SectionTitle, SortOrder);
        }
        base.Form.CurrentReport[SectionTitle].AppendLine("Build Index" + UnityEngine.Application.version);
    }
}
