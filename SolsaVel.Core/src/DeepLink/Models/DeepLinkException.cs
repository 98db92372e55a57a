/*
 * Defines the error codes and exception types used by deep link processing; DeepLinkService
 * catches them, tracks the code and turns them into a JSON error for the caller's return link. The
 * base exception carries the code and the query it failed on, and the subclasses supply their own
 * message text through the protected constructor.
 */
namespace SolsaVel.Core.DeepLink.Models
{
    /// <summary>
    /// These numbers are what callers receive as ErrorCode in error replies.
    /// </summary>
    public enum DeepLinkErrorCode
    {
        UnknownCommand = 0,
        MissingAllParameters = 1,
        ExceptionOccured = 2,
        NoReturnLink = 3,
        NoAccount = 4,
        NoDevices = 5,
        UnsupportedDevice = 6,
        UnknownUrl = 7
    }

    public class DeepLinkException : Exception
    {
        #region Constructors

        /// <summary>
        /// Leaves Query null, so the service can log and track this error but sends no error reply.
        /// </summary>
        public DeepLinkException(DeepLinkErrorCode code)
            : base($"Deep Link Exception -> {code}")
        {
            Code = code;
        }
        public DeepLinkException(DeepLinkQuery query, DeepLinkErrorCode code)
            : base($"Deep Link Exception -> {code}")
        {
            Query = query;
            Code = code;
        }

        protected DeepLinkException(DeepLinkQuery query, DeepLinkErrorCode code, string message)
            : base(message)
        {
            Query = query;
            Code = code;
        }

        #endregion // Constructors

        #region Properties

        public DeepLinkErrorCode Code { get; private set; }
        public DeepLinkQuery Query { get; }

        #endregion // Properties

    }
    public class DeepLinkInvalidCommand : DeepLinkException
    {
        public DeepLinkInvalidCommand(DeepLinkQuery query, string command)
            : base(query, DeepLinkErrorCode.UnknownCommand, $"Invalid command sent -> '{command}'")
        { }
    }

    public class DeepLinkInvalidValue : DeepLinkException
    {
        /// <summary>
        /// Reported as UnknownCommand; e.g. command unit, value x and accepted values cm and in
        /// give "Invalid value for unit sent -&gt; 'x'" followed by the line "Must be one of,
        /// cm,in".
        /// </summary>
        public DeepLinkInvalidValue(DeepLinkQuery query, string command, string value, params string[] acceptedValues)
            : base(query, DeepLinkErrorCode.UnknownCommand, 
                   ((acceptedValues != null) && acceptedValues.Any()) 
                     ? $"Invalid value for {command} sent -> '{value}'\nMust be one of, {string.Join(',', acceptedValues)}"
                     : $"Invalid value for {command} sent -> '{value}'")
        { }
    }
}
