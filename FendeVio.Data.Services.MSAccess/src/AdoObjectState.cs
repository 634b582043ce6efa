namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// The states of an ADO object, as ObjectStateEnum gives them.
    /// </summary>
    public enum AdoObjectState
    {
        adStateClosed = ADODB.ObjectStateEnum.adStateClosed,
        adStateOpen = ADODB.ObjectStateEnum.adStateOpen,
    }
}
