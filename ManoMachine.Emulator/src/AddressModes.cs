/*
 * Lists the two operand addressing modes as byte values: Direct 0, Indirect 1.
 */
namespace ManoMachine.Emulator
{
    public enum AddressModes : byte
    {
        Direct = 0,
        Indirect = 1
    }
}
