/*
 * Holds one step's compliance outcome and formats it as a header line followed by the exception
 * messages.
 */
namespace SytaRia.Compliance;

public class ComplianceValidationResult
{
    public ComplianceValidationResult(FloorPlanStep step, bool success, List<Exception> exceptions)
    {
        Step = step;
        Success = success;
        Exceptions = exceptions;
    }

    public FloorPlanStep Step { get; private init; }
    public bool Success { get; private init; }
    public List<Exception> Exceptions { get; private init; }


    public override string ToString()
    {
        var str = $"---- Compliance validation for {Step}. Success = {Success} ---- \n";
        // Messages are joined with a newline and a space, so every message after the first starts
        // with a space; with no exceptions only the header line is returned.
        var stringEnumeration =
            string.Join("\n ", Exceptions.Select(exception => exception.Message));

        return str + stringEnumeration;
    }
}
