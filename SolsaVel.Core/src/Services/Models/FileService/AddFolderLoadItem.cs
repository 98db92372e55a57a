/*
 * Load-list entry with an empty name and no creation or modification time; its Date can only be
 * assigned from inside the class through the protected setter.
 */
using System;

namespace SolsaVel.Core.Services.Models.FileService
{
    public class AddFolderLoadItem : BaseLoadItem
    {
        public override string Name => string.Empty;

        DateTime? _date;
        public override DateTime? Date { get => _date; protected set { _date = value; } }

        public override DateTime? CreatedAt => default;

        public override DateTime? LastModified => default;
    }
}
