/*
 * Read-only wrapper over a MediaCreateInfo that exposes its method, title, type and url strings.
 * The public constructor creates a new MediaCreateInfo, and ManagedMediaCollectionPage.CreateInfo
 * wraps the one a page carries.
 */
using System;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedMediaCreateInfo
    {
        private readonly MediaCreateInfo mediaCreateInfo;
        public ManagedMediaCreateInfo()
        {
            mediaCreateInfo = new MediaCreateInfo();
        }

        internal ManagedMediaCreateInfo(MediaCreateInfo mediaCreateInfo) 
        {
            this.mediaCreateInfo = mediaCreateInfo;
        }

        public string Method 
        {
            get { return mediaCreateInfo.Method; }
        }

        public string Title 
        {
            get { return mediaCreateInfo.Title; }
        }

        public string Type 
        {
            get { return mediaCreateInfo.Type; }
        }

        public string Url 
        {
            get { return mediaCreateInfo.Url; }
        }

        /// <summary>
        /// Gives assembly code the raw object back.
        /// </summary>
        internal MediaCreateInfo MediaCreateInfo 
        {
            get { return mediaCreateInfo; }
        }
    }
}
