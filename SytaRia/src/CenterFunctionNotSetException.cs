/// <summary>
/// Represents an exception that is thrown when the center function of one or more walls has not been set.
/// </summary>
internal class CenterFunctionNotSetException : Exception
{
    /// <summary>
    /// Fixed text; it does not say which wall lacks a center function.
    /// </summary>
    public override string Message => "CenterFunction is not set for one or more CoreWalls";
}
