/*
 * Holds one non-blank source line as it moves through parsing and both passes. The parser fills
 * Label, Comment, InstructionParts and MnemonicDescriptor, and an AssemblerException fills Error.
 */
using ManoMachine.Assembler.Exceptions;
using ManoMachine.Assembler.Mnemonics.Descriptors;

namespace ManoMachine.Assembler.Parsers
{
    public class AssemblyLine
    {
        /// <summary>
        /// The 1-based position in the source text, with blank lines counted.
        /// </summary>
        public int Number { get; internal set; }

        public string Code { get; internal set; }

        public string Label { get; internal set; }

        public string Comment { get; internal set; }

        public string[] InstructionParts { get; internal set; }

        public AssemblerException Error { get; internal set; }

        public MnemonicDescriptor MnemonicDescriptor { get; internal set; }

        public override string ToString()
        {
            string instructions = string.Empty;

            // Renders the tokens as {ORG},{100}; with no tokens, the Instruction field is empty.
            if (InstructionParts != null && InstructionParts.Length >= 1)
            {
                for (int i = 0; i < InstructionParts.Length - 1; i++)
                {
                    var currentPart = InstructionParts[i];
                    instructions += $"{{{currentPart}}},";
                }

                instructions += $"{{{InstructionParts[InstructionParts.Length - 1]}}}";
            }

            return $"\r\nNumber      : [{Number}]\r\nCode        : [{Code}]\r\nLabel       : [{Label}]\r\nComment     : [{Comment}]\r\nInstruction : [{instructions}]\r\n";
        }
    }
}
