/*
 * An item that can reverse itself and report whether it is currently reversed.
 */
namespace SytaRia.Model.Sortables;

public interface IReversable
{
    bool Reversed { get; }
    void Reverse();
}
