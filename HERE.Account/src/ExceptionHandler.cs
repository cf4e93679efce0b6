/*
 * Callback that receives an exception; the account service's background exception event uses this
 * type.
 */
using System;

namespace HERE.Account
{
    public delegate void ExceptionHandler(Exception exception);
}
