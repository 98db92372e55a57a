// Written for the converters: superscript and subscript digit glyphs, indexed by digit.
namespace SolsaVel.Core.Converters;

public static class ConverterConstants
{
    public const string Superscript = "⁰¹²³⁴⁵⁶⁷⁸⁹";
    public const string Subscript = "₀₁₂₃₄₅₆₇₈₉";
}
