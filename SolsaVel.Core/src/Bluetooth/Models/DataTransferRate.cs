namespace SolsaVel.Core.Bluetooth.Models
{
    public enum DataTransferRate
    {
        Unknown,
        Low,
        High,
    }
}
