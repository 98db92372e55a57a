/*
 * Input kinds: Text, Number or Decimal, with Text as zero.
 */
namespace SolsaVel.Core.Services
{
    public enum InputType
    {
        Text, Number, Decimal
    }
}
