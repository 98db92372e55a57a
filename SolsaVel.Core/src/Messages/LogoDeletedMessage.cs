/*
 * Messenger notice that a logo was deleted, carrying its path, which may be null.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class LogoDeletedMessage : MvxMessage
    {
        public string? LogoPath { get; }

        public LogoDeletedMessage(object sender, string? logoPath) 
            : base (sender)
        {
            LogoPath = logoPath;
        }
    }
}
