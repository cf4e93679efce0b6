/*
 * Throws a crash exception tagged with this library's name, raised one call below the public
 * method.
 */
using HERE.Common;

namespace HERE.Analytics.Util
{
    public static class Crasher
    {
        public static void ThrowException()
        {
            ThrowInnerException();
        }

        private static void ThrowInnerException()
        {
            throw new global::HERE.Common.Crasher.CrashException("HERE.Analytics");
        }
    }
}
