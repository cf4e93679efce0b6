/*
 * Enumerates a snapshot of layers: the constructor copies the source into a list, so later changes
 * to the source's membership do not affect the enumeration, and the index starts at -1 until
 * MoveNext.
 */
using System.Collections.Generic;
using System.Linq;

namespace CydeNo.OneWorld
{
    internal class LayerEnumerator : IEnumerator<ILayer>
    {
        private readonly IList<ILayer> collection;
        private int index;

        public LayerEnumerator(IEnumerable<ILayer> collection)
        {
            index = -1;
            this.collection = collection.ToList();
        }

        public ILayer Current
        {
            get
            {
                // Clamps the index to at least 0, so reading Current before the first MoveNext
                // returns the first layer.
                int i = System.Math.Min(System.Math.Max(0, index), collection.Count);
                return collection.ElementAt(i);
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return (++index) < collection.Count;
        }

        public void Reset()
        {
            index = -1;
        }

        public void Dispose()
        {
        }
    }
}
