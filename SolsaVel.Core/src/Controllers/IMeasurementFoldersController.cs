/*
 * Contract that gives a default MAUI colour per group id and saves a Grouping.
 */
using SolsaVel.Core.Database.Models;

namespace SolsaVel.Core.Controllers;

public interface IMeasurementFoldersController
{
    Microsoft.Maui.Graphics.Color GetDefaultColorForGroup(int groupId = 0);
    Task<bool> SaveGrouping(Grouping grouping);
}
