/*
 * Chooses right-to-left layout only when the UI culture name is exactly he-IL, ar-SA or fa-IR, so
 * other Hebrew, Arabic or Persian cultures stay left-to-right. Lrm and Lre hold the Unicode
 * left-to-right mark and left-to-right embedding characters.
 */
using Microsoft.Phone.Globalization;
using Microsoft.Phone.Maps.Services;
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Threading;
using System.Device.Location;

namespace CydeNo.OneWorld
{
    static class FlowDirectionProperties
    {

        public const string Lrm = "\u200E";

        public const string Lre = "\u202A";

        public static FlowDirection FlowDirection
        {
            get
            {
                var locale = Thread.CurrentThread.CurrentUICulture;

                return locale.ToString().Equals("he-IL") || locale.ToString().Equals("ar-SA") || locale.ToString().Equals("fa-IR")
                    ? FlowDirection.RightToLeft
                    : FlowDirection.LeftToRight;
            }
        }
    }
}
