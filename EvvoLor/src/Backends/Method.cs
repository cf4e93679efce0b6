/*
 * Lists HTTP request methods under their standard names.
 */
namespace EvvoLor.Backends
{
    internal enum Method
    {
        GET,
        POST,
        PUT,
        DELETE,
        HEAD,
        OPTIONS,
        PATCH
    }
}
