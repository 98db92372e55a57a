/*
 * Status values returned by the module verification calls in IUserDeviceService.
 */
namespace SolsaVel.Core.Services.Models;

public enum ModuleValidationStatus
{
	/// <summary>
	/// Zero, so an unset status reads as Unknown.
	/// </summary>
	Unknown = 0,
	Blocked = 1,
	Locked = 2,
	InvalidSerial = 3,
	Valid = 4,
	NoDataConnection = 5,
	WrongPassword = 6
}
