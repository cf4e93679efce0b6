/*
 * Reads an application resource by key and converts its text with a caller-supplied parser. The
 * default is returned when the key is absent or the parser reports failure.
 */
using CydeNo.OneWorld.I18n;
using System;
using System.Linq;
using System.Windows;

namespace CydeNo.OneWorld
{
    class ResourceHelper
    {
        /// <summary>
        /// Has the same shape as the framework TryParse methods, so, for example, int.TryParse can
        /// be passed directly.
        /// </summary>
        internal delegate bool StringParser<T>(string text, out T result);

        internal static T ReadFromAppSettings<T>(string appResourceName, T defaultValue, StringParser<T> parser)
        {
            T result = defaultValue;
            if (Application.Current.Resources.Contains(appResourceName))
            {
                string text = Application.Current.Resources[appResourceName].ToString();

                T val;
                if (parser(text, out val))
                {
                    result = val;
                }
            }

            return result;
        }
    }
}
