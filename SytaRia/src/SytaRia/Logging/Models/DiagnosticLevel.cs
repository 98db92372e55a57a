/*
 * Levels of diagnostic logging: none, overview or detailed output.
 */
namespace SytaRia.Logging.Models;

public enum DiagnosticLevel
{
    None,
    Overview,
    Detailed
}
