using System.Collections.Generic;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor;

/// <summary>Who works in the editor: published once the user's email and dataset are known, for extensions.</summary>
public class EditorSessionStartedEvent : PubSubEvent<EditorSessionInfo> { }

/// <summary>The signed-in user's email, the dataset the editor works in and the company's entitlements.</summary>
public record EditorSessionInfo(string Email, string DatasetId, IReadOnlyList<string> Entitlements);
