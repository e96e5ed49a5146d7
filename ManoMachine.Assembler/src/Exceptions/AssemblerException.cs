/*
 * Marks a source line as faulty. Each constructor stores the line and, when it is not null, sets
 * that line's Error back to the new exception, so creating the exception is enough to record the
 * error even if the throw is later swallowed. ToString shows the line's fields followed by the
 * message.
 */
using System;
using System.Runtime.Serialization;
using ManoMachine.Assembler.Parsers;

namespace ManoMachine.Assembler.Exceptions
{
    [Serializable]
    public class AssemblerException
        : Exception
    {
        public AssemblyLine Line { get; private set; }

        public AssemblerException(string message, AssemblyLine line)
            : base(message)
        {
            this.Line = line;
            if (this.Line != null)
                this.Line.Error = this;
        }

        public AssemblerException(string message, Exception innerException, AssemblyLine line)
            : base(message, innerException)
        {
            this.Line = line;
            if (this.Line != null)
                this.Line.Error = this;
        }

        protected AssemblerException(SerializationInfo info, StreamingContext context, AssemblyLine line)
            : base(info, context)
        {
            this.Line = line;
            if (this.Line != null)
                this.Line.Error = this;
        }

        public override string ToString()
        {
            return $"{Line}\n{Message}";
        }
    }
}
