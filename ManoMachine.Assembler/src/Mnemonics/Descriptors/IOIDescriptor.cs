/*
 * Describes an operand-free mnemonic: a line is valid only when it holds just that one token, and
 * pass 2 stores its operation code as the word.
 */
using ManoMachine.Assembler.Parsers;

namespace ManoMachine.Assembler.Mnemonics.Descriptors
{
    internal class IOIDescriptor
        : InstructionDescriptor
    {
        public IOIDescriptor(string name, ushort hexCode)
            : base(name, hexCode)
        {
        }

        public override bool IsValidInstruction(AssemblyLine assemblyLine)
        {
            return assemblyLine.InstructionParts.Length == 1;
        }
    }
}
