/*
 * An internal icon source with a fallback Uri, an internet Uri and a ManagedIconInfo builder.
 */
using CydeNo.Extensions;
using System;

namespace CydeNo.Services
{
    internal interface IPlacesIconInfo
    {
        Uri FallbackUri { get; }
        Uri InternetUri { get; }
        ManagedIconInfo BuildIconInfo();
    }
}
