/*
 * Wraps one page of a media collection. Counts, offset and the paging flag pass through, and
 * NextPageRequest wraps the request for the following page. Items turns the raw media items into
 * managed wrappers chosen by the page type. Each read of a wrapping property builds new objects,
 * so nothing is cached here.
 */
using System;
using System.Collections.Generic;
using Nokia.CALTATO;
using System.Linq;

namespace CydeNo.Extensions
{
    public class ManagedMediaCollectionPage
    {
        private readonly MediaCollectionPage page;
        public ManagedMediaCollectionPage()
        {
            this.page = new MediaCollectionPage();
        }
        internal ManagedMediaCollectionPage(MediaCollectionPage page)
        {
            this.page = page;
        }

        public uint? Available
        {
            get { return page.Available; }
        }

        public ManagedMediaCreateInfo CreateInfo
        {
            get { return new ManagedMediaCreateInfo(page.CreateInfo); }
        }

        public bool HasMorePages
        {
            get { return page.HasMorePages; }
        }

        public IReadOnlyList<ManagedMedia> Items
        {
            get 
            {
                // Chooses the wrapper from the page type. Every item is cast to the matching
                // library class, so an item of another class throws InvalidCastException.
                switch (page.Type) 
                {
                    case MediaCollectionType.MediaCollectionTypeImage:
                        // ToList builds a new list on each read, returned through the covariant
                        // IReadOnlyList<ManagedMedia>.
                        return (from x in page.Items select new ManagedImage((Image)x)).ToList();

                    case MediaCollectionType.MediaCollectionTypeReview:
                        return (from x in page.Items select new ManagedReview((Review)x)).ToList();

                    case MediaCollectionType.MediaCollectionTypeEditorial:
                        return (from x in page.Items select new ManagedEditorial((Editorial)x)).ToList();

                    // Any other page type falls back to the plain ManagedMedia base wrapper.
                    default:
                        return (from x in page.Items select new ManagedMedia(x)).ToList();
                }
            }
        }

        public ManagedMediaCollectionPageRequest NextPageRequest 
        {
            get { return new ManagedMediaCollectionPageRequest(page.NextPageRequest); }
        }

        public uint? Offset 
        {
            get { return page.Offset; }
        }

        public ManagedMediaCollectionType Type 
        {
            get { return (ManagedMediaCollectionType)page.Type; }
        }

        internal MediaCollectionPage MediaCollectionPage 
        {
            get { return page; }
        }
    }
}
