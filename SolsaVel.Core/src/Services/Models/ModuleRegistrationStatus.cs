/*
 * Registration outcomes with explicit values from zero to five; Unknown is the default.
 */
namespace SolsaVel.Core.Services.Models;

public enum ModuleRegistrationStatus
{
	Unknown = 0,
	AlreadyRegistered = 1,
	Blocked = 2,
	InvalidModule = 3,
	Success = 4,
	WrongPassword = 5,
}
