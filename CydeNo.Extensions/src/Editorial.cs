/*
 * Wraps native media and editorial objects for managed callers. ManagedEditorial hands its native
 * editorial to the ManagedMedia base, so attribution, supplier and via are read from the editorial
 * itself.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedMedia
    {
        private readonly IMedia media;

        public ManagedMedia()
        {
            media = new Media();
        }

        internal ManagedMedia(IMedia media)
        {
            this.media = media;
        }

        public string Attribution
        {
            get { return media.Attribution; }
        }

        public ManagedLinkObject Supplier
        {
            // Wraps without a null check and creates a new wrapper on each read.
            get { return new ManagedLinkObject(media.Supplier); }
        }

        public ManagedLinkObject Via
        {
            get { return new ManagedLinkObject(media.Via); }
        }
    }

    public class ManagedEditorial : ManagedMedia
    {
        private readonly Editorial editorial;

        /// <summary>
        /// Chains to the internal constructor with one new native editorial, so the base field and
        /// this field share it and the base does not create a separate Media.
        /// </summary>
        public ManagedEditorial()
            : this(new Editorial())
        {
        }

        internal ManagedEditorial(Editorial editorial)
            : base(editorial)
        {
            this.editorial = editorial;
        }

        public string Description
        {
            get { return editorial.Description; }
        }

        public string Language
        {
            get { return editorial.Language; }
        }
    }
}
