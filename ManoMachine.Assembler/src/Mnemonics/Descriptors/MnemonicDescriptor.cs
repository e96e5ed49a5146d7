/*
 * Base for mnemonic descriptors, pairing a name fixed at construction with a subclass-defined
 * check of whether an assembly line is valid.
 */
using ManoMachine.Assembler.Parsers;

namespace ManoMachine.Assembler.Mnemonics.Descriptors
{
    public abstract class MnemonicDescriptor
    {
        internal string Name { get; private set; }

        protected MnemonicDescriptor(string name)
        {
            this.Name = name;
        }

        public abstract bool IsValidInstruction(AssemblyLine assemblyLine);
    }
}
