using ManoMachine.Assembler.Parsers;

namespace ManoMachine.Assembler.Mnemonics.Descriptors
{
    /// <summary>
    /// Register-reference instruction: only the mnemonic is allowed, and its full word is fixed.
    /// </summary>
    internal class RRIDescriptor
        : InstructionDescriptor
    {
        public RRIDescriptor(string name, ushort hexCode)
            : base(name, hexCode)
        {
        }

        public override bool IsValidInstruction(AssemblyLine assemblyLine)
        {
            return assemblyLine.InstructionParts.Length == 1;
        }
    }

}
