namespace ValvoTec.Controls.Icons
{
    /// <summary>
    /// The icons a <see cref="PathIcon"/> can show (the kinds the program names).
    /// </summary>
    public enum PathIconKind
    {
        None,
        AcceptOne,
        AlertTriangle,
        ArrowDownCircle,
        CircleAlert,
        Drafting,
        DraftingArchitecture,
        KeyOutline,
        Lock,
        LockOutline,
        TableExport,
        Unlock,
        UserList,
        Warning
    }
}
