/*
 * Holds 4096 addressable words as an observable list of MemoryItem objects, each created with its
 * own index as its Address, behind one shared instance from Current. Read and Write take a 16-bit
 * address and a mode. Direct uses the address itself, while Indirect first reads the word there
 * and uses its value as the address. Enumeration yields the stored MemoryItem objects themselves.
 */
namespace ManoMachine.Emulator
{
    #region Using Directives

    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    #endregion Using Directives

    public class Memory : IEnumerable<MemoryItem>
    {
        #region Static Fields

        private static Memory memoryInstance = new Memory();

        #endregion Static Fields

        #region Fields

        /// <summary>
        /// The list is seeded with 4096 null slots so the constructor can assign by index; valid
        /// addresses are 0 through 4095.
        /// </summary>
        private ObservableCollection<MemoryItem> memoryWords = new ObservableCollection<MemoryItem>(new MemoryItem[4096]);

        #endregion Fields

        #region Constructors and Destructors

        private Memory()
        {
            for (ushort i = 0; i < this.memoryWords.Count; i++)
            {
                this.memoryWords[i] = new MemoryItem { Address = i };
            }
        }

        #endregion Constructors and Destructors

        #region Public Properties

        public static Memory Current
        {
            get { return memoryInstance; }
        }

        #endregion Public Properties

        #region Public Methods and Operators

        public short Read(ushort address, AddressModes addressMode)
        {
            // Turning the address into hex text and parsing it back in base 16 gives the same
            // number for addresses in range. For example, 0x0FFF becomes "FFF" and then 4095.
            var r = System.Convert.ToInt16(address.ToString("X"), 16);
            if (addressMode == AddressModes.Indirect)
            {
                // Indirect mode reads the word at the given address, uses its value as the final
                // address, and returns the word found there.
                r = System.Convert.ToInt16(memoryWords[r].Value.ToString("X"), 16);
                return memoryWords[r].Value;
            }
            return memoryWords[r].Value;
        }

        public void Write(short value, ushort address, AddressModes addressModes)
        {
            var r = System.Convert.ToInt16(address.ToString("X"), 16);
            if (addressModes == AddressModes.Indirect)
            {
                r = System.Convert.ToInt16(memoryWords[r].Value.ToString("X"), 16);
                memoryWords[r].Value = value;
            }
            else if (addressModes == AddressModes.Direct)
            {
                memoryWords[r].Value = value;
            }
        }

        /// <summary>
        /// Yields the MemoryItem objects in address order, so setting Value on an enumerated item
        /// changes memory.
        /// </summary>
        public IEnumerator<MemoryItem> GetEnumerator()
        {
            return this.memoryWords.GetEnumerator();
        }

        #endregion Public Methods and Operators

        #region Explicit Interface Methods

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion Explicit Interface Methods
    }
}
