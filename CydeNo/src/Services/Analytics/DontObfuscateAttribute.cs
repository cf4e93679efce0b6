using System;

namespace CydeNo.Services.Analytics
{

    /// <summary>Prevents the class item to be renamed.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    internal sealed class DontObfuscateAttribute : Attribute
    {

    }

}
