/*
 * References each settable SKMatrix property and the IsIdentity and IsInvertible getters, so that
 * linking keeps those members. The Preserve attribute keeps this class and all of its members.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using MvvmCross;
using MvvmCross.Converters;
using SkiaSharp;

namespace SolsaVel.Core.Linker;

[Preserve(AllMembers = true)]
public class LinkerPleaseInclude
{
    public void Include(SKMatrix matrix)
    {
        matrix.ScaleX = 0;
        matrix.SkewX = 0;
        matrix.TransX = 0;
        matrix.ScaleY = 0;
        matrix.SkewY = 0;
        matrix.TransY = 0;
        matrix.Persp0 = 0;
        matrix.Persp1 = 0;
        matrix.Persp2 = 0;
        matrix.Values = Array.Empty<float>();
        Console.WriteLine(matrix.IsIdentity);
        Console.WriteLine(matrix.IsInvertible);
    }
}
