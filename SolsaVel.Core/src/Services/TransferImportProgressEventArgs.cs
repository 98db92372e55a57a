/*
 * Event data for import progress carrying one flag, IsMulti, fixed at construction.
 */
using System;
namespace SolsaVel.Core.Services
{
    public class TransferImportProgressEventArgs : EventArgs
    {
        public bool IsMulti { get; private set; }

        public TransferImportProgressEventArgs(bool multi)
        {
            IsMulti = multi;
        }
    }
}
