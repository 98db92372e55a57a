/*
 * Exception type raised when the Bravodex measurement engine is missing.
 */
namespace SolsaVel.Core.GarneRio
{
    public class BravodexEngineNullException : Exception
    {
        public BravodexEngineNullException() : base("Bravodex Engine is null")
        {
        }
    }
}
