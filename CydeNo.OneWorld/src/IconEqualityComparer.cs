/*
 * Treats two map objects as equal when they are the same instance or share an Id, and hashes by Id
 * so that hash-based collections agree with that equality.
 */
using System.Collections.Generic;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    internal class IconEqualityComparer : IEqualityComparer<Nokia.CALTATO.IMapObject>
    {
        public bool Equals(Nokia.CALTATO.IMapObject x, Nokia.CALTATO.IMapObject y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            return x.Id == y.Id;
        }

        public int GetHashCode(Nokia.CALTATO.IMapObject obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
