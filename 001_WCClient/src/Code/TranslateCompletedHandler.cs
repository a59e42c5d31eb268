/*
 * Defines a callback signature that passes along one untyped result object.
 */
namespace WCClient.Code
{
    /// <summary>
    /// Handlers receive data as object and must cast it themselves.
    /// </summary>
    public delegate void TranslateCompletedHandler(object data);
}
