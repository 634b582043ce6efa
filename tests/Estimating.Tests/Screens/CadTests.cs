/*
 * Tests the CAD details view model against reflection proxies. DispatchProxy wraps
 * UpdatesPanelTests.FakeApi so that each interface call goes, by method name, to a lambda in the
 * test. IApiClient's CadDetails getter returns a second proxy of the same kind. The tests cover
 * loading a vendor's details on navigation, naming the files queued for upload, and the file type
 * sent when uploading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Cad;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

public class CadTests
{
    [Fact]
    public void Cad_details_pane_lists_the_vendors_uploaded_details()
    {
        // Records each vendor id the service is asked for, to prove that the navigation request's
        // vendor is used exactly once.
        var asked = new List<string>();
        var header = new CadDetailHeader("d1", null, "v1", CadFileType.Dwg,
            new FendeVioResourceName(ResourceOwnerType.CALVOBEX, "detail", "v1", "walls/a1"), 2048, new System.DateTime(2026, 1, 2), "me");
        var cadDetails = DispatchProxy<ICadDetailsService>((name, args) =>
        {
            // Every other method answers null. GetByVendorIdAsync answers one header whose
            // resource path is walls/a1 and whose size is 2048.
            if (name != "GetByVendorIdAsync") return null;
            asked.Add((string)args![0]!);
            return Task.FromResult(new List<CadDetailHeader> { header });
        });
        var api = DispatchProxy<IApiClient>((name, _) => name == "get_CadDetails" ? cadDetails : null);
        var vm = new CadDetailsViewModel(api, new Estimating.Tests.UiMain.RecordingMessageDialog(), new UpdatesPanelTests.Logger(), null!);

        var parameters = new NavigationParameters { { "request", new CadDetailsPickerViewRequest("v1", false) } };
        // The asserts follow without awaiting, so the load must be finished by the time
        // OnNavigatedTo returns, leaving IsBusy false.
        vm.OnNavigatedTo(new NavigationContext(null!, null!, parameters));

        Assert.Equal(new[] { "v1" }, asked);
        var row = Assert.Single(vm.CadDetailHeaders);
        Assert.Equal("walls/a1", row.FileName);
        Assert.Equal(2048, row.Size);
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public void Queued_files_are_named_relative_to_the_chosen_folder_or_by_file_name()
    {
        // No services are given: resource names are derived inside the view model alone.
        var vm = new CadDetailsViewModel(null!, null!, null!, null!);
        vm.FilesToUpload.Add(new FileUploadEntry(@"C:\Cad\Walls\A1.dwg", "A1"));
        vm.FilesToUpload.Add(new FileUploadEntry(@"C:\Cad\B2.dxf", "B2"));

        // With base C:\Cad, the path below it becomes the name with forward slashes and no
        // extension (Walls/A1). B2 sits directly under the base and stays B2.
        vm.BaseUploadPath = @"C:\Cad";
        Assert.Equal(new[] { "Walls/A1", "B2" }, vm.FilesToUpload.Select(f => f.ResourceName));

        // A base path written with forward slashes matches too.
        vm.BaseUploadPath = "C:/Cad/Walls";
        Assert.Equal("A1", vm.FilesToUpload[0].ResourceName);

        vm.FilesToUpload.Clear();
        vm.FilesToUpload.Add(new FileUploadEntry("/details/C3.dwg", ""));
        // With no base path, the name falls back to the file name without its extension, even
        // though the entry was given an empty name.
        vm.BaseUploadPath = null;
        Assert.Equal("C3", vm.FilesToUpload[0].ResourceName);
    }

    [Fact]
    public async Task An_uploaded_dxf_file_is_sent_labelled_as_dxf()
    {
        // A real temporary file with the .dxf extension, deleted in the finally block.
        var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".dxf");
        System.IO.File.WriteAllText(file, "0\nEOF\n");
        // Completed with the request CreateAsync receives. The wait is capped at 10 s because the
        // upload command runs asynchronously.
        var sent = new TaskCompletionSource<UploadCadDetailRequest>();
        var cadDetails = DispatchProxy<ICadDetailsService>((name, args) =>
        {
            if (name != "CreateAsync") return null;
            sent.TrySetResult((UploadCadDetailRequest)args![0]!);
            return Task.FromResult<CadDetailHeader>(null!);
        });
        var api = DispatchProxy<IApiClient>((name, _) => name == "get_CadDetails" ? cadDetails : null);
        var vm = new CadDetailsViewModel(api, new Estimating.Tests.UiMain.RecordingMessageDialog(), new UpdatesPanelTests.Logger(), null!) { VendorId = "v1" };
        vm.FilesToUpload.Add(new FileUploadEntry(file, "B2"));

        try
        {
            vm.BeginUploadCommand.Execute();
            Assert.Equal(CadFileType.Dxf, (await sent.Task.WaitAsync(System.TimeSpan.FromSeconds(10))).FileType);
        }
        finally
        {
            System.IO.File.Delete(file);
        }
    }

    /// <summary>
    /// Creates a T whose every call goes to handler with the method name (property getters appear
    /// as get_X) and the arguments.
    /// </summary>
    private static T DispatchProxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
