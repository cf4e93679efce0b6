using HERE.Common;

namespace HERE.Account.Common
{
	/// <summary>
	/// This class is used for UI testing and verifies the crash reporting from the application layer is working correctly.
	/// It must not be removed as it is consumed by UI tests. It is otherwise does not have any effect on the application.
	/// </summary>
	public static class Crasher
	{
		/// <summary>
		/// WARNING: THIS METHOD MUST NOT BE REMOVED.
		/// </summary>
		public static void ThrowException()
		{
            // The extra frame keeps a known two-method stack in the crash report that UI tests can
            // check.
            ThrowInnerException();
		}

		private static void ThrowInnerException()
		{
            throw new HERE.Common.Crasher.CrashException("HERE.Account");
		}
	}
}
