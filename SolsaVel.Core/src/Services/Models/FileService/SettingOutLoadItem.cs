using System;
using SolsaVel.Core.Models;

namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// A stored setting-out job in the import list; without a model it is the new-file tile.
    /// </summary>
    public class SettingOutLoadItem : BaseLoadItem
    {
        public SettingOutModel SettingOutModel { get; }

        public override string Name => SettingOutModel?.Name;

        public override DateTime? Date { get; protected set; }

        public override DateTime? CreatedAt => SettingOutModel?.Created;

        public override DateTime? LastModified => SettingOutModel?.Updated;

        public SettingOutLoadItem(SettingOutModel settingOutModel = null)
        {
            SettingOutModel = settingOutModel;
            Date = settingOutModel?.LastUsed;
        }
    }
}
