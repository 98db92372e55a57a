/*
 * Flags, so options combine; for example Save | AsCopy is 1 | 8 = 9.
 */
using System;

namespace SolsaVel.Core.ViewModels.Measurement.Models;


[Flags]
public enum SaveTypeEnum
{
    None = 0,
    Save = 1 << 0,
    SaveAs = 1 << 1,
    ViaPrompt = 1 << 2,
    AsCopy = 1 << 3,
}
