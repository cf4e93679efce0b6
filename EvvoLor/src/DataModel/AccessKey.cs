using System.Runtime.Serialization;
using EvvoLor.Exceptions;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// Type name "accessKey"; the false arguments go to MelsanorSoftDelete and
    /// MelsanorSynchronizeable.
    /// </summary>
    [ScbeType("accessKey")]
    [ScbeSoftDelete(false)]
    [ScbeSynchronizeable(false)]
    [DataContract]
    public class AccessKey : ScbeObject, IScbeChildObject
    {
        private Parent _parent;
        private bool _enabled;

        /// <summary>
        /// Creates a new instance of an Access Key for later creation on the MelsanorServer.
        /// </summary>
        /// <remarks>Make sure to set the Parent property before saving this AccessKey.</remarks>
        public AccessKey()
        {
        }

        /// <summary>
        /// Creates a new instance of an Access Key for later creation on the MelsanorServer.
        /// </summary>
        /// <param name="parentId">This argument must be the id of an existing MelsanorObject or part of a MelsanorObject.</param>
        /// <param name="parentType">This argument must be the type name of an existing MelsanorObject or part of a MelsanorObject.</param>
        /// <remarks>Make sure that the type MelsanorObject you declare here exists at the MelsanorServer, otherwise the AccessKey wont be created.</remarks>
        public AccessKey(string parentId, string parentType)
        {
            // A fresh Parent is built even when parentObject is passed; a null parentObject throws
            // before this body runs, because the chained call reads its id.
            parent = new Parent();
            parent.id = parentId;
            parent.type = parentType;
        }

        /// <summary>
        /// Creates a new instance of an Access Key for later creation on the MelsanorServer.
        /// </summary>
        /// <param name="parentObject">This argument must be an existing MelsanorObject. You can also pass a part of a MelsanorObject (e.g. picture, serviceEntry, accessKey, etc.).</param>
        /// <remarks>Make sure that the MelsanorObject you declare here exists at the MelsanorServer, otherwise the AccessKey wont be created.</remarks>
        public AccessKey(ScbeObject parentObject)
            : this(parentObject.id, parentObject.ScbeTypeName()) {}

        /// <summary>
        /// A null parent is left out of the JSON even though the property is marked required.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [ScbeRequiredProperty]
        public Parent parent
        {
            get
            {
                return _parent;
            }
            set
            {
                if (_parent != value)
                {
                    // Changing fires while the old value is still stored and Changed after the new
                    // one, and only when the value differs.
                    NotifyPropertyChanging("parent");
                    _parent = value;
                    NotifyPropertyChanged("parent");
                }
            }
        }

        /// <summary>
        /// With EmitDefaultValue false, enabled is written to JSON only when true; false is
        /// omitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled != value)
                {
                    NotifyPropertyChanging("enabled");
                    _enabled = value;
                    NotifyPropertyChanged("enabled");
                }
            }
        }
    }
}
