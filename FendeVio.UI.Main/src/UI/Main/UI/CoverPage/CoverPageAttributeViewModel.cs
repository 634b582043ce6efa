using Prism.Mvvm;
using System;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.CoverPage;

/// <summary>
/// Represents a single cover page attribute with anchor, title, and body content
/// </summary>
public class CoverPageAttributeViewModel : BindableBase
{
    public CoverPageAttributeViewModel()
    {

    }

    public CoverPageAttributeViewModel(string anchor, string title, string body, bool isTitleBlockAttribute)
    {
        // HasTitle is true when the anchor had a BODY or TITLE suffix, e.g. "JOB_NAME_TITLE" gives
        // base "JOB NAME" and true.
        HasTitle = SetAnchorBase(anchor);
        Title = title;
        Body = body;
        IsTitleBlockAttribute = isTitleBlockAttribute;
    }

    /// <summary>
    /// The body, and the title where the anchor has one, come from the job instead of being passed
    /// in.
    /// </summary>
    public CoverPageAttributeViewModel(string anchor, Job job, bool isTitleBlockAttribute = false)
    {
        HasTitle = SetAnchorBase(anchor);
        IsTitleBlockAttribute = isTitleBlockAttribute;
        SetDefaultProperties(job);
    }

    /// <summary>
    /// The sets the Anchor property so that if the the property's anchor includes _BODY, etc,
    /// the Anchor will be set without the _BODY and associated info. Body and Title properties
    /// will be unaffected. This method also returns a boolean indicating whether the anchor is
    /// actually a base anchor, meaning it did not have _BODY, etc.
    /// </summary>
    private bool SetAnchorBase(string anchor)
    {
        // Underscores become spaces before the suffixes are stripped, so "NOTES_BODY" becomes
        // "NOTES BODY" and then "NOTES".
        BaseAnchor = anchor.ToUpper().Replace("_", " ").Replace(" BODY", " ").Replace(" TITLE", " ").Trim();

        var checkAnchor = anchor.ToUpper().Replace("_", " ").Trim();

        // Differs from the base only if a suffix was removed; a plain "NOTES" gives false.
        return BaseAnchor != checkAnchor;
    }

    /// <summary>
    /// Indicates whether or not the anchor string passed in is the
    /// base anchor of this attribute.
    /// </summary>
    public bool IsBaseAnchor(string anchor)
    {
        // The passed anchor is normalised the same way as BaseAnchor, so "Notes_Title" matches a
        // base of "NOTES".
        anchor = anchor.ToUpper().Replace("_", " ").Replace(" BODY", " ").Replace(" TITLE", " ").Trim();

        return string.Equals(BaseAnchor, anchor, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true if the baseAnchor string passed in matches the anchor
    /// string passed in when both are stripped down to their "base components,"
    /// removing things like _BODY/_TITLE, underscores, and whitespace.
    /// </summary>
    public static bool IsBaseAnchor(string anchor, string baseAnchor)
    {
        // Only the anchor is normalised; baseAnchor must already be in base form, e.g. "JOB NAME".
        anchor = anchor.ToUpper().Replace("_", " ").Replace(" BODY", " ").Replace(" TITLE", " ").Trim();

        return string.Equals(baseAnchor, anchor, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This method takes an anchor name, including _BODY and _TITLE and the like, and returns
    /// either the Title or Body string associated with the ViewModel that has that anchor.
    /// </summary>
    public string GetStringFromFullAnchor(string anchor)
    {
        anchor = anchor.ToUpper();

        // Any anchor containing TITLE anywhere returns the title; every other anchor returns the
        // body.
        if (anchor.Contains("TITLE"))
        {
            return Title;
        }

        return Body;
    }

    /// <summary>
    /// A unique key used to identify a field in the DOCX template (excluding _TITLE or _BODY suffixes).
    /// </summary>
    private string _anchor;
    public string BaseAnchor
    {
        get { return _anchor; }
        set { SetProperty(ref _anchor, value); }
    }

    /// <summary>
    /// The display name of the field, shown in the ListBoxItem.Header bound to the attribute.
    /// </summary>
    private string _title;
    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    /// <summary>
    /// The multiline text content of the field, shown in the TextBox bound to the attribute.
    /// </summary>
    private string _body;
    public string Body
    {
        get { return _body; }
        set { SetProperty(ref _body, value); }
    }

    /// <summary>
    /// Indicates whether or not the attribute is comes from a dedicated title block on
    /// a drawing sheet or not. If so, it has slightly different logic when it comes to
    /// updating the property values and saving to the underlying model.
    /// </summary>
    private bool _isTitleBlockAttribute;
    public bool IsTitleBlockAttribute
    {
        get { return _isTitleBlockAttribute; }
        set { SetProperty(ref _isTitleBlockAttribute, value); }
    }

    /// <summary>
    /// Indicates whether or not the anchor has mapped title fields too, so
    /// that it can display the title or just the body.
    /// </summary>
    private bool _hasTitle;
    public bool HasTitle
    {
        get { return _hasTitle; }
        set { SetProperty(ref _hasTitle, value); }
    }

    /// <summary>
    /// Indicates whether this attribute has mapped anchors in the current
    /// context of printing to the client, so it knows whether or not to show
    /// the field content when including it in the client output.
    /// </summary>
    private bool _isVisibleInCurrentTemplate;
    public bool IsVisibleInCurrentTemplate
    {
        get { return _isVisibleInCurrentTemplate; }
        set { SetProperty(ref _isVisibleInCurrentTemplate, value); }
    }
    
    /// <summary>
    /// This property is just helper, in case we want to
    /// show something to the user to indicate that the
    /// field content will be modified or ignored when generating
    /// the output PDF document.
    /// </summary>
    public bool IsGeneratedAttribute
    {
        get
        {
            // These names match the cases in SetDefaultProperties, and the comparison is
            // case-sensitive, so they must stay in upper case.
            return BaseAnchor == "FRAME SCHEDULE" ||
                    BaseAnchor == "GLASS SCHEDULE" ||
                    BaseAnchor == "DOOR SCHEDULE" ||
                    BaseAnchor == "JOB NAME" ||
                    BaseAnchor == "VENDOR NAME" ||
                    BaseAnchor == "NOTES" ||
                    BaseAnchor == "LEDGENDS" ||
                    BaseAnchor == "SHEETS" ||
                    BaseAnchor == "EXCLUSIONS" ||
                    BaseAnchor == "DATE" ||
                    BaseAnchor == "DRAWN BY" ||
                    BaseAnchor == "ESTIMATOR" ||
                    BaseAnchor == "CURRENTDATE" ||
                    BaseAnchor == "JOBNAME";
        }
    }

    internal FendeVio.Models.CoverPageAttribute ToModel()
    {
        return new FendeVio.Models.CoverPageAttribute(BaseAnchor, Title, Body, IsTitleBlockAttribute);
    }

    /// <summary>
    /// With onlyBody set, the body is refreshed from the job and a title the user edited is kept.
    /// </summary>
    internal void SetDefaultProperties(FendeVio.Models.Job job, bool onlyBody = false)
    {
        switch (BaseAnchor.ToUpper())
        {
            case "FRAME SCHEDULE":

                if (!onlyBody)
                {
                    Title = "FRAME SCHEDULE";
                }

                // One line per item with CRLF breaks; a job with none gives an empty body.
                Body = string.Join("\r\n", job.FramingSystems.Select(f => f.Description));

                break;

            case "DOOR SCHEDULE":

                if (!onlyBody)
                {
                    Title = "DOOR SCHEDULE";
                }

                Body = string.Join("\r\n", job.Entrances.Select(e => e.Description));

                break;

            case "GLASS SCHEDULE":

                if (!onlyBody)
                {
                    Title = "GLASS SCHEDULE";
                }

                Body = string.Join("\r\n", job.GlassProducts.Select(g => g.Description));

                break;

            case "NOTES":

                if (!onlyBody)
                {
                    Title = "NOTES";
                }

                Body = job.Notes ?? string.Empty;

                break;

            // The anchor is spelled "LEDGENDS" while the title shown is "LEGENDS"; template
            // anchors must use that anchor spelling to match.
            case "LEDGENDS":

                if (!onlyBody)
                {
                    Title = "LEGENDS";
                }

                Body = "";

                break;

            case "EXCLUSIONS":

                if (!onlyBody)
                {
                    Title = "EXCLUSIONS";
                }

                Body = "";

                break;

            case "JOB NAME":
            case "JOBNAME":

                if (!onlyBody)
                {
                    Title = "JOB";
                }

                Body = job.Name;

                break;

            // Title is never set here, so a vendor name keeps whatever title it already had.
            case "VENDOR NAME":

                Body = job.VendorName ?? string.Empty;

                break;
            case "CURRENTDATE":
            case "DATE":

                if (!onlyBody)
                {
                    Title = "DATE";
                }

                // The date is taken when defaults are applied, in a two-digit year form such as
                // 03/07/25.
                Body = DateTime.Now.ToString("MM/dd/yy");

                break;

            case "DRAWN BY":
            case "ESTIMATOR":

                if (!onlyBody)
                {
                    Title = "DRAWN BY";
                }

                Body = job.Estimator;

                break;

            default:

                Body = string.Empty;

                // Unknown anchors blank the body, and blank the title only when the anchor carried
                // a title suffix.
                if (HasTitle)
                {
                    Title = string.Empty;
                }

                break;
        }
    }
}
