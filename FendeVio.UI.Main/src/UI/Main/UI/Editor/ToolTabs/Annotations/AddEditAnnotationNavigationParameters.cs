using FendeVio.Models;
using Annotation = FendeVio.Models.Annotation;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    /// <summary>
    /// Passed under the "request" key; OnNavigatedTo throws if it is missing. A null Annotation
    /// means add, otherwise edit.
    /// </summary>
    public class AddEditAnnotationNavigationParameters
    {
        public AddEditAnnotationNavigationParameters(Annotation annotation, AnnotationType type)
        {
            Annotation = annotation;
            Type = type;
        }

        public Annotation Annotation { get; }
        public AnnotationType Type { get; }
    }
}
