/*
 * Carries every line's parse error at once so that Assemble can report them together.
 */
using System;
using System.Collections.Generic;

namespace ManoMachine.Assembler.Exceptions
{
    public class AggregateAssemblerException
        : AggregateException
    {
        public AggregateAssemblerException(IEnumerable<AssemblerException> innerExceptions)
            : base(innerExceptions)
        {
        }
    }
}
