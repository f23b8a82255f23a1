namespace TWS_Constants
{
    /// <summary>
    /// Kind of a stored document (CDocument.ActionType, stored as a number), and the timeline filters
    /// CQueriesDocuments accepts in its place.
    /// </summary>
    public enum EActionType
    {
        CALL,
        SMS,
        FILTER_ALL,
        FILTER_CALLS_ANSWERED,
        FILTER_CALLS_INCOMING,
        FILTER_CALLS_NOT_ANSWERED,
        FILTER_DOCUMENTS
    }
}
