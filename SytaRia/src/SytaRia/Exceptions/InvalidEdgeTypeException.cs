namespace SytaRia.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown when a method call is invalid for the
    /// current status of a shape, line or floor plan. if a feature is not supported
    /// by the current status this exception is thrown.
    /// </summary>
    public class InvalidEdgeTypeException : System.Exception
    {
        /// <summary>
        /// Parameterless form leaves the base default message, which is what InputStep uses.
        /// </summary>
        public InvalidEdgeTypeException() { }
        /// <summary>
        /// Use this overload to say which edge or type was rejected.
        /// </summary>
        public InvalidEdgeTypeException(string message) : base(message) { }
    }
}
