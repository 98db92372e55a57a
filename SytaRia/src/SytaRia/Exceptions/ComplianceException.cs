/*
 * Wraps a ComplianceValidationResult so callers can inspect it; the message is that result's
 * formatted text.
 */
using SytaRia.Compliance;

namespace SytaRia.Exceptions;

public class ComplianceException : Exception
{
    public ComplianceException(ComplianceValidationResult result)
    {
        Result = result;
    }

    public ComplianceValidationResult Result { get; private init; }

    public override string Message => Result.ToString();
}
