using System.Collections;
using System.Collections.Generic;

namespace ManoMachine.Common
{
    /// <summary>
    /// Assembled words by address, enumerated in the order each address was first written, so
    /// the first entry is the program's first word.
    /// </summary>
    public class MemoryMap : IEnumerable<KeyValuePair<ushort, short>>
    {
        private readonly OrderedDictionary<ushort, short> _words = new OrderedDictionary<ushort, short>();

        public short this[int address]
        {
            set { _words[(ushort)address] = value; }
        }

        public IEnumerator<KeyValuePair<ushort, short>> GetEnumerator()
        {
            return _words.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
