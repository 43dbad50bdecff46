namespace com.hp.siam.models
{
    /// <summary>
    /// Kind of directive a request document is decoded for; the lower-case names are aliases.
    /// </summary>
    public enum SiamRequestDirectiveType
    {
        GET = 0,
        PUT = 1,
        EXEC = 2,
        get = GET,
        put = PUT,
        exec = EXEC,
    }

    /// <summary>
    /// Result of a whole request document. Names that mean the same are aliases of one value.
    /// </summary>
    public enum DocumentDispositionCode
    {
        OK = 0,
        Success = OK,
        SUCCESS = OK,
        Failure = 1,
        RequestiSUnsupported = 2,
        DocumentDispositionTempUnavailable = 3,
        ROLLBACK_REQUEST_INVALID = 4,
        INVALID_ROLLBACK_GET = ROLLBACK_REQUEST_INVALID,
    }

    /// <summary>
    /// Result of a provider operation before it is known.
    /// </summary>
    public enum ProviderOperationResponse
    {
        FAILURE = DocumentDispositionCode.Failure,
    }
}
