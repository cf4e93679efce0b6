/*
 * Defines the marker attributes that tag data-model classes and properties. They carry a type
 * name, soft-delete support, a member cap with its order field, collection membership, sync
 * support, or a required flag. Each attribute stores its constructor argument in a private field
 * and exposes it through a read-only property, so the value is fixed where the attribute is
 * applied. For example, RecentPlace carries a cap of 25 ordered by accessedTime.
 */
using System;

namespace EvvoLor.DataModel
{
    /// <summary>
    /// This attribute applies to classes only, and by the default Inherited setting a subclass
    /// without its own tag reports its base class's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ScbeTypeAttribute : Attribute
    {
        public string Name
        {
            get
            {
                return _name;
            }
        }

        public ScbeTypeAttribute(string name)
        {
            _name = name;
        }

        private string _name;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ScbeSoftDeleteAttribute : Attribute
    {
        public bool SupportsSoftDelete
        {
            get
            {
                return _softDelete;
            }
        }

        public ScbeSoftDeleteAttribute(bool softDelete)
        {
            _softDelete = softDelete;
        }

        private bool _softDelete;
    }

    /// <summary>
    /// This attribute and the next two have no AttributeUsage, so each may be placed on any target,
    /// once.
    /// </summary>
    public class ScbeMemberLimitAttribute : Attribute
    {
        public int MemberLimit
        {
            get
            {
                return _memberLimit;
            }
        }

        public ScbeMemberLimitAttribute(int memberLimit)
        {
            _memberLimit = memberLimit;
        }

        private int _memberLimit;
    }

    public class ScbeMemberLimitOrderFieldAttribute : Attribute
    {
        public string orderField
        {
            get
            {
                return _orderField;
            }
        }

        public ScbeMemberLimitOrderFieldAttribute(string orderField)
        {
            _orderField = orderField;
        }

        private string _orderField;
    }

    public class ScbeCollectionMemberAttribute : Attribute
    {
        public bool SupportsCollections
        {
            get
            {
                return _collectionAdd;
            }
        }

        public ScbeCollectionMemberAttribute(bool collectionAdd)
        {
            _collectionAdd = collectionAdd;
        }

        private bool _collectionAdd;
    }

    [AttributeUsageAttribute(AttributeTargets.Class)]
    public class ScbeSynchronizeable : Attribute
    {
        public bool SupportsSync
        {
            get
            {
                return _synchronizeable;
            }
        }

        public ScbeSynchronizeable(bool synchronizeable)
        {
            _synchronizeable = synchronizeable;
        }

        private bool _synchronizeable;
    }


    /// <summary>
    /// Carries no data; its presence alone marks a property, as on FavoritesUser.id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ScbeRequiredPropertyAttribute : Attribute
    {

    }
}
