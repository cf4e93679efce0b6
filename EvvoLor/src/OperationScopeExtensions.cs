/*
 * Tests whether a scope contains every bit of LocalScope or RemoteScope; extra bits are ignored,
 * so a combined scope passes both.
 */
namespace EvvoLor
{
    public static class OperationScopeExtensions
    {
        public static bool IsLocalOperation(this OperationScope scope)
        {
            return (scope & OperationScope.LocalScope) == OperationScope.LocalScope;
        }

        public static bool IsRemoteOperation(this OperationScope scope)
        {
            return (scope & OperationScope.RemoteScope) == OperationScope.RemoteScope;
        }
    }
}
