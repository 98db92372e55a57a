/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace SytaRia;

public class SytaRiaProcessing
{
    public SytaRiaProcessing()
    {
    }
}
