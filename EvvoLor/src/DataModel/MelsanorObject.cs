/*
 * Defines the abstract base for the program's stored data objects. It holds local bookkeeping
 * (local id, modified flag, local collection strings) and the identity and audit fields exchanged
 * under the data contract. Every setter raises PropertyChanging before storing and PropertyChanged
 * after, and only when the value actually differs. Static helpers use reflection to read
 * class-level attributes from a concrete type, telling callers its type name and whether it
 * supports collections, soft delete, a member limit or sync, and whether a "parent" property is
 * marked required. Under DataContract only the DataMember properties are serialized, so localId,
 * locallyModified, deleted and the local collection strings stay out of the serialized form.
 */
namespace EvvoLor.DataModel
{
    using EvvoLor.Db;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Reflection;
    
    /// <summary>
    /// The type name read through ScbeTypeName for this base is "melsanorObject"; the soft-delete
    /// attribute is given false here.
    /// </summary>
    [ScbeType("melsanorObject")]
    [ScbeSoftDelete(false)]
    [DataContract]
    public abstract class ScbeObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Set only from inside the assembly through the internal setter; not a DataMember, so it
        /// never leaves the local store.
        /// </summary>
        private int _localId;
        private bool _locallyModified;

        /// <summary>
        /// Held by reference; the setter compares list instances, so adding to or removing from the
        /// current list raises no events.
        /// </summary>
        private List<String> _collectionId;

        /// <summary>
        /// These three internal strings carry local collection state and are not serialized.
        /// </summary>
        private String _localCollectionId;
        private String _localCollectionIdAdded;
        private String _localCollectionIdRemoved;

        private String _id;
        private String _clientId;
        private String _instanceId;
        private bool _deleted;
        private String _creatorId;
        private long _createdTime;
        private long _updatedTime;
        
        /// <summary>
        /// Each property in this class follows this pattern: an equal value is a no-op, otherwise
        /// Changing fires, the field is stored, then Changed fires, so listeners see the old value
        /// first and the new one after.
        /// </summary>
        public int localId {
            get {
                return _localId;
            }
            internal set {
                if (_localId != value) {
                    NotifyPropertyChanging("localId");
                    _localId = value;
                    NotifyPropertyChanged("localId");
                }
            }
        }

        public bool locallyModified {
            get {
                return _locallyModified;
            }
            set {
                if (_locallyModified != value) {
                    NotifyPropertyChanging("locallyModified");
                    _locallyModified = value;
                    NotifyPropertyChanged("locallyModified");
                }
            }
        }
       
        
        /// <summary>
        /// With EmitDefaultValue false, a null list is left out of the serialized output rather
        /// than written as null.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public virtual List<String> collectionId {
            get {
                return _collectionId;
            }
            set {
                // This is a reference comparison: assigning a different list with the same
                // contents still raises both events.
                if (_collectionId != value) {
                    NotifyPropertyChanging("collectionId");
                    _collectionId = value;
                    NotifyPropertyChanged("collectionId");
                }
            }
        }

        /// <summary>
        /// Internal and without DataMember, so only code in this assembly sees it and it is not
        /// serialized.
        /// </summary>
        internal String localCollectionId {
            get {
                return _localCollectionId;
            }
            set {
                if (_localCollectionId != value) {
                    NotifyPropertyChanging("localCollectionId");
                    _localCollectionId = value;
                    NotifyPropertyChanged("localCollectionId");
                }
            }
        }

        internal String localCollectionIdAdded
        {
            get
            {
                return _localCollectionIdAdded;
            }
            set
            {
                if (_localCollectionIdAdded != value)
                {
                    NotifyPropertyChanging("localCollectionIdAdded");
                    _localCollectionIdAdded = value;
                    NotifyPropertyChanged("localCollectionIdAdded");
                }
            }
        }

        internal String localCollectionIdRemoved
        {
            get
            {
                return _localCollectionIdRemoved;
            }
            set
            {
                if (_localCollectionIdRemoved != value)
                {
                    NotifyPropertyChanging("localCollectionIdRemoved");
                    _localCollectionIdRemoved = value;
                    NotifyPropertyChanged("localCollectionIdRemoved");
                }
            }
        }

        /// <summary>
        /// Nothing here generates the id; a null id is omitted when serialized.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]        
        public virtual String id {
            get {
                return _id;
            }
            set {
                if (_id != value) {
                    NotifyPropertyChanging("id");
                    _id = value;
                    NotifyPropertyChanged("id");
                }
            }
        }
        
        [DataMember(EmitDefaultValue=false)]
        public String clientId {
            // The getter lazily creates a GUID string the first time it is read and stores it
            // without raising any events, so it never returns null and serialization always writes
            // a value.
            get {
                if (_clientId == null) {
                    _clientId = Guid.NewGuid().ToString();
                }
                return _clientId;
            }
            set {
                if (_clientId != value)
                {
                    // A null or empty value is ignored without error, so once an id exists it can
                    // be replaced but never cleared. Example: the setter is given "" while the id
                    // is "abc"; the values differ, this check fails, and "abc" remains.
                    if(!String.IsNullOrEmpty(value))
                    {
                        NotifyPropertyChanging("clientId");
                        _clientId = value;
                        NotifyPropertyChanged("clientId");
                    }
                    
                }
            }

        }
        
        [DataMember(EmitDefaultValue=false)]
        public String instanceId {
            get {
                return _instanceId;
            }
            set {
                if (_instanceId != value) {
                    NotifyPropertyChanging("instanceId");
                    _instanceId = value;
                    NotifyPropertyChanged("instanceId");
                }
            }
        }
        
        /// <summary>
        /// Has no DataMember, so the deleted flag is not carried in the serialized form.
        /// </summary>
        public virtual bool deleted {
            get {
                return _deleted;
            }
            set {
                if (_deleted != value) {
                    NotifyPropertyChanging("deleted");
                    _deleted = value;
                    NotifyPropertyChanged("deleted");
                }
            }
        }
        
        [DataMember(EmitDefaultValue=false)]
        public String creatorId {
            get {
                return _creatorId;
            }
            set {
                if (_creatorId != value) {
                    NotifyPropertyChanging("creatorId");
                    _creatorId = value;
                    NotifyPropertyChanged("creatorId");
                }
            }
        }
        
        /// <summary>
        /// EmitDefaultValue false means a time of 0 is omitted when serialized, so 0 and an unset
        /// time look the same.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public long createdTime {
            get {
                return _createdTime;
            }
            set {
                if (_createdTime != value) {
                    NotifyPropertyChanging("createdTime");
                    _createdTime = value;
                    NotifyPropertyChanged("createdTime");
                }
            }
        }
        
        [DataMember(EmitDefaultValue=false)]
        public long updatedTime {
            get {
                return _updatedTime;
            }
            set {
                if (_updatedTime != value) {
                    NotifyPropertyChanging("updatedTime");
                    _updatedTime = value;
                    NotifyPropertyChanged("updatedTime");
                }
            }
        }

        /// <summary>
        /// Reads the attribute from the runtime type of this instance, not from the declared type.
        /// Returns null when the type has no MelsanorType attribute.
        /// </summary>
        public String ScbeTypeName() {
            String typename = null;
            // Does the same lookup as the static overload, applied to GetType().
            var attrib = this.GetType().GetTypeInfo().GetCustomAttribute(typeof(ScbeTypeAttribute));
            if (attrib != null) {
                ScbeTypeAttribute melsanorTypeAttribute = (ScbeTypeAttribute)attrib;
                typename = melsanorTypeAttribute.Name;
            }

            return typename;
        }

        /// <summary>
        /// Static form for callers holding only a Type, such as before any instance exists; returns
        /// null when the attribute is absent.
        /// </summary>
        public static String ScbeTypeName(Type type)
        {
            String typename = null;
            var attrib = type.GetTypeInfo().GetCustomAttribute(typeof(ScbeTypeAttribute));
            if (attrib != null)
            {
                ScbeTypeAttribute melsanorTypeAttribute = (ScbeTypeAttribute)attrib;
                typename = melsanorTypeAttribute.Name;
            }
            return typename;
        }

        /// <summary>
        /// When the attribute is absent the type is treated as not supporting collections.
        /// </summary>
        internal static bool SupportsCollections(Type type)
        {
            bool isCollection = false;
            var attrib = type.GetTypeInfo().GetCustomAttribute(typeof(ScbeCollectionMemberAttribute));
            if (attrib != null) {
                ScbeCollectionMemberAttribute collectionAttribute = (ScbeCollectionMemberAttribute)attrib;
                isCollection = collectionAttribute.SupportsCollections;
            }

            return isCollection;
        }

        /// <summary>
        /// When the attribute is absent soft delete is reported as unsupported.
        /// </summary>
        internal static bool SupportsSoftDelete(Type type)
        {
            bool supportsSoftDelete = false;
            var attrib = type.GetTypeInfo().GetCustomAttribute(typeof(ScbeSoftDeleteAttribute));
            
            if (attrib != null)
            {
                ScbeSoftDeleteAttribute dataModelAttribute = (ScbeSoftDeleteAttribute)attrib;
                supportsSoftDelete = dataModelAttribute.SupportsSoftDelete;
            }

            return supportsSoftDelete;
        }

        /// <summary>
        /// Only a positive limit counts. Example: MemberLimit 5 gives true; a missing attribute,
        /// which makes GetMemberLimit return 0, or a negative value gives false.
        /// </summary>
        internal static bool SupportsMemberLimit(Type type)
        {
            int maxCount = GetMemberLimit(type);
            if (maxCount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetDeclaredProperty looks only at properties declared on this exact type, not inherited
        /// ones. The result is null when the attribute is missing or its orderField names no
        /// property declared there.
        /// </summary>
        internal static PropertyInfo GetMemberLimitOrderProperty(Type type) {
            PropertyInfo orderProperty = null;
            var attrib = type.GetTypeInfo().GetCustomAttribute(typeof(ScbeMemberLimitOrderFieldAttribute));
            if (attrib != null) {
                ScbeMemberLimitOrderFieldAttribute orderAttribute = (ScbeMemberLimitOrderFieldAttribute)attrib;
                orderProperty = type.GetTypeInfo().GetDeclaredProperty(orderAttribute.orderField);
            }
            return orderProperty;
        }

        /// <summary>
        /// Returns 0 when the attribute is absent, and SupportsMemberLimit reads that as no limit.
        /// </summary>
        internal static int GetMemberLimit(Type type)
        {
            int maxCount = 0;
            var attrib = type.GetTypeInfo().GetCustomAttribute(typeof(ScbeMemberLimitAttribute));
            
            if (attrib != null)
            {
                ScbeMemberLimitAttribute limitAttrib = (ScbeMemberLimitAttribute)attrib;
                maxCount = limitAttrib.MemberLimit;
            }

            return maxCount;
        }

        /// <summary>
        /// Unlike the other flags this one defaults to true, so a type syncs unless the attribute
        /// is present and says otherwise.
        /// </summary>
        internal static bool SupportsSync(Type type)
        {
            bool supportsSync = true;
            var attrib = type.GetTypeInfo().GetCustomAttribute(typeof(ScbeSynchronizeable));
            
            if (attrib != null)
            {
                ScbeSynchronizeable dataModelAttribute = (ScbeSynchronizeable)attrib;
                supportsSync = dataModelAttribute.SupportsSync;
            }

            return supportsSync;
        }

        /// <summary>
        /// A type counts as a child only if it has a property named "parent" carrying the
        /// required-property attribute.
        /// </summary>
        internal static bool IsAChild(Type type) {
            return ScbeObject.IsRequiredProperty(type, "parent");
        }

        internal static bool IsRequiredProperty(Type type, String propertyName)
        {
            bool isRequiredProperty = false;
            // Type.GetProperty matches public properties by exact, case-sensitive name, inherited
            // ones included; a missing property gives false.
            var prop = type.GetProperty(propertyName);
            if (prop != null) {
                object[] attributes = prop.GetCustomAttributes(typeof(ScbeRequiredPropertyAttribute),
                                     true);
                // The first matching attribute is enough for the property to count as required;
                // further attributes are not examined.
                foreach (var attrib in attributes)
                {
                    ScbeRequiredPropertyAttribute requiredProperty = attrib as ScbeRequiredPropertyAttribute;
                    if (requiredProperty != null)
                    {
                        isRequiredProperty = true;
                        break;
                    }
                }

            }
            return isRequiredProperty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected so derived classes can raise the same events for their own properties; with no
        /// subscribers nothing is raised.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Setters call this before storing the new value, so handlers can still read the old one.
        /// </summary>
        protected void NotifyPropertyChanging(String propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
