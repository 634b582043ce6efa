using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FendeVio.Api.Models;
using FendeVio.Data.Services;
using FendeVio.UI.Common.Markdown;

namespace FendeVio.Modules.Main.UI.PatchNotes.Updates
{
    /// <summary>
    /// Resolves image references in post markdown against the current post's media endpoint.
    /// </summary>
    public class UpdatePostMediaResolver : IMarkdownMediaResolver
    {
        private readonly IApiClient _apiClient;

        public UpdatePostMediaResolver(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        /// <summary>The post the markdown being rendered belongs to; media is scoped to it.</summary>
        public string PostId { get; set; }

        /// <summary>
        /// Returns null with no post set or on a non-2xx status, so the image is just not shown.
        /// </summary>
        public async Task<MarkdownMedia> GetMediaAsync(string fileName)
        {
            if (string.IsNullOrWhiteSpace(PostId))
                return null;

            using (var response = await _apiClient.UpdatePosts.GetMediaAsync(PostId, fileName))
            {
                if (response.StatusCode < 200 || response.StatusCode > 299)
                    return null;

                // The body is copied into memory so the bytes outlive the disposed response.
                using (var buffer = new MemoryStream())
                {
                    // Don't dispose response.Stream: the response owns it.
                    await response.Stream.CopyToAsync(buffer);

                    var contentType = "application/octet-stream";
                    // Only the first Content-Type value is used; without the header it falls back
                    // to a generic binary type.
                    if (response.Headers.TryGetValue("Content-Type", out var values))
                    {
                        foreach (var value in values)
                        {
                            contentType = value;
                            break;
                        }
                    }

                    return new MarkdownMedia(buffer.ToArray(), contentType);
                }
            }
        }
    }

    /// <summary>
    /// Shows the markdown of the selected update post and retargets media resolution whenever the
    /// data context changes.
    /// </summary>
    public partial class UpdatesPanelView : UserControl
    {
        public UpdatesPanelView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Clearing first stops images from the previous post being served for files of the same
        /// name in the new one.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A new selected post: drop image bytes cached for the previous post and retarget the resolver.
            markdownView.ClearMediaCache();
            markdownView.MediaResolver = (e.NewValue as UpdatesPanelViewModel)?.MediaResolver;
            if (e.OldValue is UpdatesPanelViewModel oldViewModel)
                oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            if (e.NewValue is UpdatesPanelViewModel newViewModel)
                newViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Another post shown by the same view model: its media must not come from the previous post's cache.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UpdatesPanelViewModel.CurrentPost))
                markdownView.ClearMediaCache();
        }
    }
}
