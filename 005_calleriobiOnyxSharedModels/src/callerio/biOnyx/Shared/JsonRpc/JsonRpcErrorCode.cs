namespace callerio.biOnyx.Shared.JsonRpc
{
    /// <summary>
    /// JSON-RPC 2.0 error codes; the range -32000 to -32099 is for the application's own errors.
    /// </summary>
    public enum JsonRpcErrorCode
    {
        ParseError = -32700,
        InvalidRequest = -32600,
        MethodNotFound = -32601,
        InvalidParams = -32602,
        InternalError = -32603,
        ServerError = -32000,
        Forbidden = -32001,
        Unauthorized = -32002,
    }
}
