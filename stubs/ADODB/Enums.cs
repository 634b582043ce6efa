// Stand-in for the ADODB interop assembly (ActiveX Data Objects 2.x): only the enums this tree uses,
// with the values the ADO documentation gives them.
namespace ADODB
{
    public enum CursorLocationEnum { adUseNone = 1, adUseServer = 2, adUseClient = 3, adUseClientBatch = 3 }

    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3 }

    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3, adLockBatchOptimistic = 4 }

    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1, adStateConnecting = 2, adStateExecuting = 4, adStateFetching = 8 }

    /// <summary>
    /// Only the four schemas that Connection.OpenSchema answers are listed; ADO's SchemaEnum has
    /// many more members.
    /// </summary>
    public enum SchemaEnum { adSchemaColumns = 4, adSchemaIndexes = 12, adSchemaTables = 20, adSchemaForeignKeys = 27 }

    public enum ExecuteOptionEnum { adOptionUnspecified = -1, adAsyncExecute = 16, adAsyncFetch = 32, adExecuteNoRecords = 128 }

    public enum CommandTypeEnum { adCmdUnspecified = -1, adCmdText = 1, adCmdTable = 2, adCmdStoredProc = 4, adCmdUnknown = 8 }

    public enum ConnectOptionEnum { adConnectUnspecified = -1, adAsyncConnect = 16 }

    public enum AffectEnum { adAffectCurrent = 1, adAffectGroup = 2, adAffectAll = 3 }

    public enum SearchDirectionEnum { adSearchBackward = -1, adSearchForward = 1 }

    public enum DataTypeEnum
    {
        adEmpty = 0, adSmallInt = 2, adInteger = 3, adSingle = 4, adDouble = 5, adCurrency = 6, adDate = 7,
        adBSTR = 8, adBoolean = 11, adVariant = 12, adDecimal = 14, adTinyInt = 16, adUnsignedTinyInt = 17,
        adBigInt = 20, adGUID = 72, adBinary = 128, adChar = 129, adWChar = 130, adNumeric = 131,
        adDBTimeStamp = 135, adVarChar = 200, adLongVarChar = 201, adVarWChar = 202, adLongVarWChar = 203,
        adVarBinary = 204, adLongVarBinary = 205
    }
}
