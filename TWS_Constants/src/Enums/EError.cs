namespace TWS_Constants
{
    /// <summary>
    /// Result of a monitor or device request (CGenericMonitor, IGenericDevice). ER_None is success.
    /// </summary>
    public enum EError
    {
        ER_None,
        ER_Failure,
        ER_DEVICE_NOT_FOUND,
        ER_DEVICE_CANT_MONITOR,
        ER_FUNCTION_DEPRECATED,
        ER_INVALID_ARGUMENT,
        ER_PARAMETER_MISSING,
        ER_PBX_FAILURE,
        ER_REQUEST_CANT_BE_DONE,
        ER_SERVICE_NOT_OPERATIONNAL
    }
}
