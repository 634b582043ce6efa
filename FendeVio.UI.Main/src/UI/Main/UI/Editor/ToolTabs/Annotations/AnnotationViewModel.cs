using Prism.Mvvm;
using System.Drawing;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations;

/// <summary>
/// This is a view model representation of a <see cref="Annotation"/> for the view.
/// </summary>
public class AnnotationViewModel : BindableBase
{
    /// <summary>
    /// The annotation must not be null; FromModel reads its members without a check.
    /// </summary>
    public AnnotationViewModel(Annotation annotation)
    {
        FromModel(annotation);
    }

    /// <summary>
    /// The contents of the annotation
    /// </summary>
    private string _note;
    public string Note
    {
        get { return _note; }
        set { SetProperty(ref _note, value); }
    }

    /// <summary>
    /// The font size for the note
    /// </summary>
    private int _fontSize;
    public int FontSize
    {
        get { return _fontSize; }
        set { SetProperty(ref _fontSize, value); }
    }

    /// <summary>
    /// The annotation type
    /// </summary>
    private AnnotationType _type;
    public AnnotationType Type
    {
        get { return _type; }
        set { SetProperty(ref _type, value); }
    }


    /// <summary>
    /// The underlying annotation model
    /// </summary>
    private Annotation _model;
    public Annotation Model
    {
        get { return _model; }
        set { SetProperty(ref _model, value); }
    }

    private Color _color;
    /// <summary>
    /// The annotation color
    /// </summary>
    public Color Color
    {
        get { return _color; }
        set { SetProperty(ref _color, value); }
    }

    /// <summary>
    /// Assigns the fields from the model to this object
    /// </summary>
    /// <param name="annotation">The annotation model</param>
    private void FromModel(Annotation annotation)
    {
        Type = annotation.Type;
        // This is the base colour; the typed branches below may replace it.
        Color = annotation.Color;

        // Only text and leader annotations set Model, Note and FontSize; any other type keeps only
        // Type and Color.
        if (annotation is TextAnnotation text)
        {
            Model = text;
            Note = text.Note;
            FontSize = text.FontSize;

            // IsRed is compared to true, so both false and null fall through to the stored colour.
            if (text.IsRed == true)
            {
                Color = Color.Red;
            }
            else
            {
                // An empty colour is shown as white, so a note with no colour set still gets a
                // drawable value.
                Color = text.Color == Color.Empty ? Color.White : text.Color;
            }
        }
        else if (annotation is LeaderAnnotation leader)
        {
            Model = leader;
            Note = leader.Note;
            FontSize = leader.FontSize;
            Color = leader.Color;

            if (leader.IsRed == true)
            {
                Color = Color.Red;
            }
            else
            {
                Color = leader.Color == Color.Empty ? Color.White : leader.Color;
            }
        }
    }
}
