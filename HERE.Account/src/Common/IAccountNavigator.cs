using HERE.Common;

namespace HERE.Account.Common
{
    /// <summary>
    /// Navigator for the account flow.
    /// </summary>
    public interface IAccountNavigator : INavigator
    {
        void ClearAccountFromStack();
        /// <summary>
        /// Clears the stack. This method should be called when all account flow is completed.
        /// </summary>
        void ClearStack();
    }
}
