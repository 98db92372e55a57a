namespace SolsaVel.Core.Services.Models;

/// <summary>
/// The numbering skips 2, so the values are not contiguous.
/// </summary>
public enum ModuleValidationStatus
{
	Unknown = 0,
	Blocked = 1,
	InvalidSerial = 3,
	Valid = 4,
	NoDataConnection = 5,
	WrongPassword = 6
}
