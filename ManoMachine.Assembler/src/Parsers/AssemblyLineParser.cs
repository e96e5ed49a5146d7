/*
 * Splits one source line into a comment, a label and instruction tokens, then looks up the
 * mnemonic's descriptor and lets it validate the tokens. Every problem is raised as an
 * AssemblerException, which also records itself on the line. A line with no instruction, such as a
 * comment-only line, returns with MnemonicDescriptor still null, and both passes skip it.
 */
using System;
using ManoMachine.Assembler.Exceptions;
using System.Text.RegularExpressions;
using ManoMachine.Assembler.Mnemonics;

namespace ManoMachine.Assembler.Parsers
{
    internal static class AssemblyLineParser
    {
        internal static void Parse(ref AssemblyLine assemblyLine)
        {
            if (String.IsNullOrWhiteSpace(assemblyLine.Code))
                return;

            // Everything from the first slash on, slash included, is the comment; for example,
            // "LOP, BUN X I / loop" gives the comment "/ loop", the label LOP and the tokens BUN,
            // X and I.
            var commentIndex = assemblyLine.Code.IndexOf('/');

            if (commentIndex >= 0)
            {
                var count = assemblyLine.Code.Length - commentIndex;
                assemblyLine.Comment = assemblyLine.Code.Substring(commentIndex, count);
            }

            if (commentIndex == 0)
                return;

            var endIndex = commentIndex == -1 ? assemblyLine.Code.Length : commentIndex;
            // On a line without a comment, Trim also removes the '\r' left behind when Assemble
            // splits CRLF text on '\n'.
            var code = assemblyLine.Code.Substring(0, endIndex).Trim();

            string label = null;
            string instruction = null;

            string[] parts = code.Split(new[] { ',' }, StringSplitOptions.None);

            // More than one comma, as in "A, B, C", is rejected.
            if (parts.Length > 2)
            {
                throw new AssemblerException("more than comma is detected", assemblyLine);
            }
            else if (parts.Length == 2)
            {
                label = parts[0];
                instruction = parts[1];
            }
            else if (parts.Length == 1)
            {
                instruction = parts[0];
            }
            else
            {
                throw new AssemblerException("unexpected format is detected", assemblyLine);
            }

            // Label = [a-zA-Z][a-zA-Z0-9]?[a-zA-Z0-9]?
            if (label != null)
            {
                label = label.Trim();
                MatchCollection labelMatches = Regex.Matches(label, "[a-zA-Z][a-zA-Z0-9]?[a-zA-Z0-9]?");
                if (labelMatches.Count == 1 && labelMatches[0].Index == 0 && labelMatches[0].Length == label.Length)
                {
                    assemblyLine.Label = label;
                }
                else
                {
                    throw new AssemblerException("invalid label", assemblyLine);
                }
            }

            instruction = instruction.Trim();

            // A label with nothing after its comma, as in "A," or "A, / note", is an error, while
            // an empty instruction part without a label simply returns.
            if (label != null && String.IsNullOrWhiteSpace(instruction))
                throw new AssemblerException("invalid instruction", assemblyLine);

            if (String.IsNullOrWhiteSpace(instruction))
                return;

            assemblyLine.InstructionParts = instruction.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            assemblyLine.MnemonicDescriptor = MnemonicsDictionary.GetDescriptor(assemblyLine.InstructionParts[0]);

            if (assemblyLine.MnemonicDescriptor == null)
                throw new AssemblerException("invalid mnemonic", assemblyLine);

            // A false result gives the generic message; descriptors may instead throw a more
            // specific one themselves.
            if (!assemblyLine.MnemonicDescriptor.IsValidInstruction(assemblyLine))
                throw new AssemblerException("invalid instruction", assemblyLine);
        }
    }
}
