/*
 * Wraps an IconInfo so managed callers can read and change its metadata strings, fetch its content
 * bytes and serialize it with StoreState. Instances are made inside the assembly, chiefly by
 * ManagedIcons, whose RestoreIconInfo accepts the string that StoreState returns. Info gives the
 * raw IconInfo back to assembly code. Uid, Url and IsContentAvailable are read-only here, while
 * the other strings pass through in both directions.
 */
using System.Diagnostics;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedIconInfo
    {
        #region Constructor
        private readonly IconInfo iconInfo;

        internal ManagedIconInfo(IconInfo iconInfo)
        {
            // A null argument stops in an attached debugger but is still stored, after which every
            // member throws NullReferenceException.
            if (iconInfo == null) Debugger.Break();
            this.iconInfo = iconInfo;
        }

        #endregion

        #region Public Properties
        public string Badge
        {
            get
            {
                return iconInfo.Badge;
            }
            set
            {
                iconInfo.Badge = value;
            }
        }

        public string Format
        {
            get
            {
                return iconInfo.Format;
            }
            set
            {
                iconInfo.Format = value;
            }
        }

        public string IconGroup
        {
            get
            {
                return iconInfo.IconGroup;
            }
            set
            {
                iconInfo.IconGroup = value;
            }
        }

        public bool IsContentAvailable
        {
            get
            {
                return iconInfo.IsContentAvailable;
            }
        }

        public string Size
        {
            get
            {
                return iconInfo.Size;
            }
            set
            {
                iconInfo.Size = value;
            }
        }

        public string Theme
        {
            get
            {
                return iconInfo.Theme;
            }
            set
            {
                iconInfo.Theme = value;
            }
        }

        public string Uid
        {
            get
            {
                return iconInfo.Uid;
            }
        }

        public string Url
        {
            get
            {
                return iconInfo.Url;
            }
        }

        public string Usage
        {
            get
            {
                return iconInfo.Usage;
            }
            set
            {
                iconInfo.Usage = value;
            }
        }

        internal IconInfo Info
        {
            get { return iconInfo; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks the wrapped IconInfo for the bytes on each call; nothing is cached here.
        /// </summary>
        public byte[] GetContent()
        {
            return iconInfo.GetContent();
        }

        /// <summary>
        /// The returned string is the form that ManagedIcons.RestoreIconInfo accepts.
        /// </summary>
        public string StoreState()
        {
            return iconInfo.StoreState();
        }

        #endregion
    }
}
