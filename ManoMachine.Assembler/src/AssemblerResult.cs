using System;
using System.Collections.ObjectModel;

namespace ManoMachine.Assembler
{
    /// <summary>
    /// What one Assemble call gives back: errors as (line number, message), the symbols and the
    /// words as (address, word), and the address of the first word.
    /// </summary>
    public class AssemblerResult
    {
        public ObservableCollection<Tuple<int, string>> Errors { get; set; }

        public ObservableCollection<Tuple<string, ushort>> SymbolsTable { get; set; }

        public ObservableCollection<Tuple<ushort, short>> MemoryMap { get; set; }

        public ushort StartAddress { get; set; }
    }
}
