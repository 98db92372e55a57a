/*
 * Supplies default display colors for measurement groups and saves groupings through the file
 * service. Colors are derived by adding the current user's ID to the group ID and passing the sum
 * to the color generator. A save counts as successful only when the file service reports exactly
 * one affected item.
 */
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Services;
using Microsoft.Maui.Graphics;
using MvvmCross.Commands;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SolsaVel.Core.Controllers
{
    public class MeasurementFoldersController : IMeasurementFoldersController
    {
        private readonly IUserAccountController _accountController;
        private readonly IColorGeneratorService _colorGeneratorService;
        private readonly IFileService _fileService;

        public MeasurementFoldersController(IUserAccountController accountController,
                                            IColorGeneratorService colorGeneratorService,
                                            IFileService fileService)
        {
            _accountController = accountController;
            _colorGeneratorService = colorGeneratorService;
            _fileService = fileService;
        }

        /// <summary>
        /// With no signed-in user the ID is 0. User 7 with group 3 yields 10, the same input as
        /// user 10 with group 0, so those two pairs get the same color.
        /// </summary>
        public Color GetDefaultColorForGroup(int groupId = 0)
        {
            var userId = _accountController.CurrentUser?.ID ?? 0;
            return _colorGeneratorService.GenerateColorFromInt((userId + groupId));
        }

        /// <summary>
        /// Any result other than 1 maps to false, including 0 and counts above 1.
        /// </summary>
        public async Task<bool> SaveGrouping(Grouping grouping)
        {
            return (await _fileService.SaveGrouping(grouping) == 1);
        }
    }
}
