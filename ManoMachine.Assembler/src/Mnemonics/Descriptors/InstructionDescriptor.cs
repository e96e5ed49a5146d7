/*
 * Base for mnemonics with a fixed operation code, which pass 2 either stores directly or combines
 * with an address.
 */
using ManoMachine.Assembler.Parsers;

namespace ManoMachine.Assembler.Mnemonics.Descriptors
{
    internal abstract class InstructionDescriptor : MnemonicDescriptor
    {
        internal ushort OperationCode { get; private set; }

        public InstructionDescriptor(string name, ushort operationCode)
            : base(name)
        {
            this.OperationCode = operationCode;
        }
    }
}
