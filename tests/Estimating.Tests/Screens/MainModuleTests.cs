using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// MainModule registers for navigation every view the code opens by name. The views are WPF controls,
/// which this test project cannot load (a generic call naming one fails at JIT for want of
/// PresentationFramework), so the registrations are read from MainModule's compiled RegisterViews:
/// each RegisterForNavigation&lt;TView&gt;() call there registers TView under its type name.
/// (MainModuleWpfTests.cs.txt holds the same check through the container, for a test run with WPF.)
/// </summary>
public class MainModuleTests
{
    /// <summary>
    /// Every name the built code navigates to: RequestNavigate, the window manager's ShowDialog, Show and
    /// ShowSingleInstance, the tool-tab containers' DefaultToolTabViewName, the editor's view-name members
    /// and the entrance editor's panels. Not here: AuthenticateView (the App registers it) and the two
    /// windows the fabrication extension registers when it loads (ElevationFabrication3DView,
    /// SmartConfigView). ViewNameConstants' one name, EntranceBuilderView, is opened by no code and no
    /// view holds it.
    /// </summary>
    internal static readonly string[] Navigated =
    {
        "AboutView", "AddCutView", "AddEditGlassCutsView", "AddFinalPartView", "AddGlassTypeView",
        "AddInventoryItemView", "AddPartTypeView", "AddPartView", "AnnotationToolTabAddView",
        "AnnotationToolTabContainerView", "AnnotationToolTabView", "ArchesToolTabAddView",
        "ArchesToolTabContainer", "ArchesToolTabView", "AssemblyToolTabAddView", "AssemblyToolTabContainer",
        "AssemblyToolTabView", "BugReportView", "BulkElevationImportView", "CadDetailsView",
        "ContactItemView", "ContactsListView", "CoverPageView", "DoorFrameAssemblyDetailView",
        "DoorFramesPickerView", "DoorLeafAssemblyDetailView", "DoorLeavesPickerView", "DoorsToolTabAddView",
        "DoorsToolTabContainer", "DoorsToolTabView", "EditDoorFrameView", "EditDoorLeafView",
        "EditEntranceView", "EditFramingSystemView", "EditGlassCutView", "EditJobDetailsView",
        "EditMultipliersView", "EditVendorView", "EditorSettingsView", "EditorView", "ElevationDrawingView",
        "ElevationToolTabView", "ElevationTotalsView", "ElevationsView", "EntrancesListView",
        "ErrorListView", "ExcludeToolTabAddView", "ExcludeToolTabContainer", "ExcludeToolTabView",
        "FinalPartsView", "FinishesView", "FramePropertiesPanel", "FramingSystemAssemblyDetailView",
        "FramingSystemsPickerView", "GlassCutsTableView", "GlassDrawingsView", "GlassPickerView",
        "GlassProductBuilderView", "GlassToolTabView", "HorizontalToolTabAddView",
        "HorizontalToolTabContainer", "HorizontalToolTabView", "ImportElevationView",
        "InSwingDoorChangeNotificationView", "InventoryView", "JobAttributesView", "JobCutListView",
        "JobEntrancesView", "JobExplorerView", "JobOperableWindowListView", "JobsListView",
        "JointsToolTabContainerView", "JointsToolTabView", "LabelMenu", "LaborHubView", "LaborToolTabView",
        "LeafPropertiesPanel", "MarkupView", "MergeToolTabAddView", "MergeToolTabContainer",
        "MergeToolTabView", "NewElevationView", "NewJobView", "OperableWindowTemplateAddView",
        "OperableWindowTemplateListView", "OperableWindowToolTabContainerView", "OperableWindowToolTabView",
        "PanelToolTabAddView", "PanelToolTabContainer", "PanelToolTabInsertRemoveView", "PanelToolTabView",
        "PartSyncView", "PartsPickerView", "PartsWindowView", "PatchNotesView", "PrintElevationsView",
        "ProfileImportView", "ProposalView", "RakeToolTabAddView", "RakeToolTabContainerView",
        "RakeToolTabView", "ReportOptionsView", "ReportsExplorerView", "ReportsView",
        "RhinoCutListExportView", "SettingsDockView", "SettingsHubView", "SetupCompleteView",
        "SetupVendorsView", "SetupWelcomeView", "SetupWizardView", "ShopDrawingsView",
        "SpliceConfigurationView", "SpliceToolTabAddView", "SpliceToolTabContainer", "SpliceToolTabView",
        "StockListView", "StopAdapterToolTabView", "SystemConfigurationIssueReportView",
        "TermsAndPrivacyView", "TestToolTabView", "ThisCloudBasedSoftwareView", "TigerStopExportView",
        "UberEntranceViewer", "VendorManagerView", "VendorUpdateView"
    };

    [Fact]
    public void MainModule_registers_every_view_the_code_navigates_to()
    {
        var registered = RegisteredViewNames();

        Assert.Empty(Navigated.Except(registered));
        Assert.Equal(registered.Count, registered.Distinct().Count());
    }

    /// <summary>The type names of the views MainModule.RegisterViews passes to RegisterForNavigation.</summary>
    private static List<string> RegisteredViewNames()
    {
        var path = typeof(FendeVio.Modules.Main.Services.GridSortService).Assembly.Location;
        using var pe = new PEReader(File.OpenRead(path));
        var md = pe.GetMetadataReader();
        var module = md.TypeDefinitions.Select(md.GetTypeDefinition)
            .Single(t => md.GetString(t.Name) == "MainModule" && md.GetString(t.Namespace) == "FendeVio.Modules.Main");
        var registerViews = module.GetMethods().Select(md.GetMethodDefinition)
            .Single(m => md.GetString(m.Name) == "RegisterViews");
        var il = pe.GetMethodBody(registerViews.RelativeVirtualAddress).GetILBytes();

        var names = new List<string>();
        for (var i = 0; i + 4 < il.Length; i++)
        {
            // call (0x28) of a generic method instantiation (a MethodSpec token, table 0x2B)
            if (il[i] != 0x28 || il[i + 4] != 0x2B) continue;
            var spec = md.GetMethodSpecification(MetadataTokens.MethodSpecificationHandle(BitConverter.ToInt32(il, i + 1) & 0xFFFFFF));
            if (spec.Method.Kind != HandleKind.MemberReference
                || md.GetString(md.GetMemberReference((MemberReferenceHandle)spec.Method).Name) != "RegisterForNavigation") continue;

            var signature = md.GetBlobReader(spec.Signature);
            signature.ReadSignatureHeader();
            signature.ReadCompressedInteger();
            signature.ReadSignatureTypeCode();
            var view = signature.ReadTypeHandle();
            names.Add(view.Kind == HandleKind.TypeDefinition
                ? md.GetString(md.GetTypeDefinition((TypeDefinitionHandle)view).Name)
                : md.GetString(md.GetTypeReference((TypeReferenceHandle)view).Name));
            i += 4;
        }
        return names;
    }
}
