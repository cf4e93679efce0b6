/*
 * Exposes a native contact detail as read-only label, type and value strings.
 */
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedContactDetail
    {
        readonly IContactDetail contactDetail;

        /// <summary>
        /// Creates an empty native detail. With no setters, its strings can only hold whatever the
        /// new native object holds.
        /// </summary>
        public ManagedContactDetail()
        {
            contactDetail = new ContactDetail();
        }

        internal ManagedContactDetail(IContactDetail contactDetail)
        {
            this.contactDetail = contactDetail;
        }

        public string Label
        {
            get { return contactDetail.Label; }
        }

        public string Type
        {
            get { return contactDetail.Type; }
        }

        public string Value
        {
            get { return contactDetail.Value; }
        }

        internal IContactDetail ContactDetail
        {
            get { return contactDetail; }
        }
    }
}
