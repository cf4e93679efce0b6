using System;
using System.Windows.Controls;

namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// The teaser above a list of places; a tap on it is reported through TeaserTap.
    /// </summary>
    public class ListTeaser : ContentControl
    {
        public ListTeaser()
        {
            Tap += (sender, e) =>
            {
                var handler = TeaserTap;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler TeaserTap;
    }
}
