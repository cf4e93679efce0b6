/*
 * Wraps a native address as a mutable managed object, and each property reads and writes straight
 * through to that native instance. The internal Address accessor returns the native object so code
 * in this assembly can hand it to native calls. Edits made through the setters are therefore seen
 * by anything else that holds the same native address.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedAddress
    {
        readonly Address address;

        /// <summary>
        /// Creates an empty native address to be filled through the setters; the internal
        /// constructor instead wraps one taken from native results, such as a discovery context.
        /// </summary>
        public ManagedAddress()
        {
            address = new Address();
        }

        internal ManagedAddress(Address address)
        {
            this.address = address;
        }

        public String City
        {
            get { return address.City; }
            // The value is stored on the native address immediately, with no validation or
            // copying.
            set { address.City = value; }
        }

        public String Country
        {
            get { return address.Country; }
            set { address.Country = value; }
        }

        public String CountryCode
        {
            get { return address.CountryCode; }
            set { address.CountryCode = value; }
        }

        public String County
        {
            get { return address.County; }
            set { address.County = value; }
        }

        public String District
        {
            get { return address.District; }
            set { address.District = value; }
        }

        public String Floor
        {
            get { return address.Floor; }
            set { address.Floor = value; }
        }

        public String House
        {
            get { return address.House; }
            set { address.House = value; }
        }

        public String Neighborhood
        {
            get { return address.Neighborhood; }
            set { address.Neighborhood = value; }
        }

        public String PostalCode
        {
            get { return address.PostalCode; }
            set { address.PostalCode = value; }
        }

        public String State
        {
            get { return address.State; }
            set { address.State = value; }
        }

        public String StateCode
        {
            get { return address.StateCode; }
            set { address.StateCode = value; }
        }

        public String Street
        {
            get { return address.Street; }
            set { address.Street = value; }
        }

        public String Suite
        {
            get { return address.Suite; }
            set { address.Suite = value; }
        }

        public String Text
        {
            get { return address.Text; }
            set { address.Text = value; }
        }

        /// <summary>
        /// Returns the wrapped instance itself, so changes through it and through this wrapper's
        /// setters affect the same object.
        /// </summary>
        internal Address Address
        {
            get { return address; }
        }
    }
}
