using System.Collections;
using System.Collections.Generic;

namespace ManoMachine.Common
{
    /// <summary>
    /// Label addresses in the order they were first inserted; inserting a symbol again gives it
    /// the new address and keeps its place.
    /// </summary>
    public class SymbolsTable : IEnumerable<KeyValuePair<string, ushort>>
    {
        private readonly OrderedDictionary<string, ushort> _symbols = new OrderedDictionary<string, ushort>();

        public void Insert(string symbol, ushort address)
        {
            _symbols[symbol] = address;
        }

        public bool Contains(string symbol)
        {
            return _symbols.ContainsKey(symbol);
        }

        public ushort GetAddress(string symbol)
        {
            return _symbols[symbol];
        }

        public IEnumerator<KeyValuePair<string, ushort>> GetEnumerator()
        {
            return _symbols.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
