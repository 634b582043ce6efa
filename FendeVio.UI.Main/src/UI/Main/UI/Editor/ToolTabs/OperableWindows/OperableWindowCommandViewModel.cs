/*
 * Wraps an OperableWindowCommand for data binding: the constructor keeps the command, flattens its
 * glass location labels into one comma-separated string and stores the matching window template,
 * and each property setter raises change notification through SetProperty.
 */
using System.Linq;
using Prism.Mvvm;
using FendeVio.Core.Metadata;
using FendeVio.Models.Commands;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.OperableWindows
{
    public class OperableWindowCommandViewModel : ValidatableBindableBase
    {
        private OperableWindowTemplate _windowTemplate;
        private string _windowTemplateId;
        private string _glassLocationLabelsString;

        public OperableWindowCommandViewModel(OperableWindowCommand opWinCommand, OperableWindowTemplate windowTemplate)
        {
            Command = opWinCommand;
            // For example, labels A and B become "A, B". Nothing in this class writes an edited
            // string back to Command's label list.
            GlassLocationLabelsString = string.Join(", ", opWinCommand.GlassLocationLabels);
            WindowTemplate = windowTemplate;
        }

        public OperableWindowCommand Command { get; private set; }

        public OperableWindowTemplate WindowTemplate
        {
            get => _windowTemplate;
            set => SetProperty(ref _windowTemplate, value);
        }

        /// <summary>
        /// The constructor does not set this property, so it stays null until a caller assigns it.
        /// </summary>
        public string WindowTemplateId
        {
            get => _windowTemplateId;
            set => SetProperty(ref _windowTemplateId, value);
        }

        public string GlassLocationLabelsString
        {
            get => _glassLocationLabelsString;
            set => SetProperty(ref _glassLocationLabelsString, value);
        }
    }
}
