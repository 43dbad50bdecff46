namespace com.hp.siam
{
    /// <summary>
    /// Result of one item of a request document. Names that mean the same are aliases of one value.
    /// </summary>
    public enum ItemDispositionCode
    {
        OK = 0,
        Success = OK,
        PF_SUCCESS = OK,
        GenericFailure = 1,
        DirectiveFailure = GenericFailure,
        MethodNotFound = 2,
        UNKNOWN_METHOD = MethodNotFound,
        INVALID_PROPERTY = 3,
        MISMATCHED_ARGUMENT_TYPES = 4,
        PF_NOTSUPPORTED = 5,
        PF_FAILED = 6,
        PF_WMI_ERROR = 7,
        PF_BAD_PARAM_STR = 8,
        PF_INVALID_STATE = 9,
        PF_NOTFOUND = 10,
        INTERNAL_ERROR = 11,
        DEVICE_BUSY = 12,
    }
}
