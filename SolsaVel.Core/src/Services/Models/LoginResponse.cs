/*
 * Outcomes of a login attempt, from Success to specific network, server and account failures.
 */
namespace SolsaVel.Core.Services.Models;

public enum LoginResponse
{
	Success,
	RequiresVerification,
	AccessDenied,
	NetworkFailure,
	InternalServerError,
	OperationTimeout,
	GenericFailure,
	Cancelled,
	TokenExpired,
	AppConfigFailure,
     ReauthenticationSubjectFailure,
	NoUserFound
}
