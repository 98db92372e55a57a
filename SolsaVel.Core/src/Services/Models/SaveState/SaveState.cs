/*
 * Records whether there are unsaved changes and when the last save happened, if ever.
 */
using System;

namespace SolsaVel.Core.Services.Models.SaveState
{
    public class SaveState
    {
        public bool UnsavedChanges { get; set; }

        public DateTime? LastSaved { get; set; }
    }
}
