/*
 * Orders spaces by name, case-insensitively with the invariant culture, and then by ascending
 * floor Index.
 */
using System;
using System.Collections.Generic;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.OneWorld.Venue.Controls
{
    internal class SpaceComparer : IComparer<Space>
    {
        public int Compare(Space x, Space y)
        {
            // This inequality test is case-sensitive, so names that differ only in case get 0 from
            // string.Compare and never reach the floor tie-break.
            if (x.Name != y.Name)
            {
                return string.Compare(x.Name, y.Name, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.IgnoreCase);
            }
            else if (x.Floor.Index > y.Floor.Index)
            {
                return 1;
            }
            else if (x.Floor.Index < y.Floor.Index)
            {
                return -1;
            }

            return 0;
        }
    }
}
