/*
 * Keeps PamCall recordings in CollectionBase's inner list, in the order added, read back by
 * zero-based index.
 */
using System.Collections;

namespace mcePhone
{
    /// <summary>
    /// The recordings that ReadPamCalls lists.
    /// </summary>
    public class PamCallCollection : CollectionBase
    {
        public void Add(PamCall call)
        {
            List.Add(call);
        }

        public PamCall this[int index]
        {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException.
            get { return (PamCall)List[index]; }
        }
    }
}
