namespace FendeVio.Core.Processing.ActionAlerts;

/// <summary>Stable action-alert identity keys raised by Core code paths.</summary>
public static class ActionAlertCodes
{
    /// <summary>An entrance that cannot be ordered.</summary>
    public const string EntranceNotOrderable = "ENTRANCE_NOT_ORDERABLE";
}
