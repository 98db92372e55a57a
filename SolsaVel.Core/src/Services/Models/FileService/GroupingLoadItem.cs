using System;
using SolsaVel.Core.Database.Models;

namespace SolsaVel.Core.Services.Models.FileService
{
    /// <summary>
    /// A folder in the load list with the count, dates and features of the measurements in it.
    /// </summary>
    public class GroupingLoadItem : BaseLoadItem
    {
        public Grouping Grouping { get; }

        public int Count { get; }

        public bool IsFilterable { get; }

        public bool HasDrawings { get; }

        public bool HasBackground { get; }

        public bool HasNotes { get; }

        public override string Name => Grouping?.Name;

        public override DateTime? Date { get; protected set; }

        public override DateTime? CreatedAt { get; }

        public override DateTime? LastModified { get; }

        public bool HasBeenModified => LastModified != CreatedAt;

        public GroupingLoadItem(Grouping grouping, DateTime? date, int count, DateTime? createdAt = null, DateTime? modifiedAt = null,
            bool isFilterable = false, bool hasDrawings = false, bool hasBackground = false, bool hasNotes = false)
        {
            Grouping = grouping;
            Date = date;
            Count = count;
            CreatedAt = createdAt;
            LastModified = modifiedAt;
            IsFilterable = isFilterable;
            HasDrawings = hasDrawings;
            HasBackground = hasBackground;
            HasNotes = hasNotes;
        }
    }
}
