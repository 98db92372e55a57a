/// <summary>
/// Float comparison with an optional tolerance; null takes the default of a tenth of a millimetre.
/// </summary>
internal static class NullableComparison
{
    public static bool ApproximatelyEqual(float a, float b, float? epsilon) => MathF.Abs(a - b) <= (epsilon ?? 1e-4f);
}
