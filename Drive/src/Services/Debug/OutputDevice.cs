/*
 * Flag set of output targets; File | Console gives 3, which selects both.
 */
using System;

namespace Drive.Services.Debug
{
    [Flags]
    internal enum OutputDevice
    {
        File = 1,
        Console = 2
    }
}
