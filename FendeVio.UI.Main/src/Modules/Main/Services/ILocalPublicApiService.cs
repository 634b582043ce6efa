
namespace FendeVio.Modules.Main.Services;

/// <summary>
/// The editor's built-in local public API service: a LocalApiServer with baked-in routes and
/// optional extras. Implemented by LocalPublicApiServiceImpl. Shared by the agent chat and the Cads
/// MCP page.
/// </summary>
public interface ILocalPublicApiService
{
	/// <summary>
	/// Url and DiscoveryFilePath are only meaningful while this is true; DiscoveryFilePath is null
	/// when stopped.
	/// </summary>
	bool IsRunning { get; }

	/// <summary>Base URL, e.g. http://127.0.0.1:5711.</summary>
	string? Url { get; }

	/// <summary>Current discovery file path (per-user stable filename), or null when not running.</summary>
	string? DiscoveryFilePath { get; }

	/// <summary>Email of the actor the server was started for; must match the request header.</summary>
	string? ActorEmail { get; }

	/// <summary>Admin-entitled (customer.admin/internal.admin); admin sessions see the admin surface.</summary>
	bool IsAdminSession { get; }

	/// <summary>AI Assistant entitled (customer.ai_assistant/internal.dev). Gates starting the server at all.</summary>
	bool IsEntitled { get; }

	/// <summary>Scopes the current session may expose as API routes (denied scopes removed).</summary>
	IReadOnlyList<string> CurrentScopes { get; }

	/// <summary>Every supported tool group with who's allowed: customers (from the matrix) plus the shop's LLMSettings overrides as read-only customer rows. Backs the AI Assistant → Shop Settings
	/// tab; the Editor Settings copy layers editable user overrides on top.</summary>
	IReadOnlyList<AgentToolGroupAccess> ToolGroups { get; }

	/// <summary>The ONE place that knows the rewrite-proxy base — the server returns only a path.</summary>
	string? ToolCatalogUrl { get; }

	/// <summary>
	/// JSON form of the tool catalog; ToolCatalogUrl remains the only place that knows the proxy
	/// base.
	/// </summary>
	string? ToolCatalogJsonUrl { get; }

	/// <summary>Raised when the running state or advertised URL changes.</summary>
	event EventHandler? StateChanged;

	/// <summary>Entitlements changed — re-evaluate and start/stop to match. Uses the last actor unless one is given.</summary>
	Task RefreshAsync(string? actorEmail = null);

	/// <summary>
	/// Stop stays in effect until RefreshAsync re-evaluates entitlements and starts the server
	/// again.
	/// </summary>
	Task StopAsync();
}
