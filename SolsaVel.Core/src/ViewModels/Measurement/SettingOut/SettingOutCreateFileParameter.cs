/*
 * Carries an imported file's name, its parsed targets and its creation path to the page that
 * creates the setting-out file.
 */
using SolsaVel.Core.Models;
using SolsaVel.Core.Services.Models.Target;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut;

public class SettingOutCreateFileParameter
{
    public string FileName { get; set; }

    public List<Target> Targets { get; set; }

    public SettingOutModel.CreationPath Origin { get; set; }

    public SettingOutModel SettingOutModel { get; set; }
}
