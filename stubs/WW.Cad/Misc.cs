// Stands in for the WW.Cad library's licence call, its exception and namespaces SolsaVel.Core imports without using a member.
using System;
using System.Collections.Generic;

namespace WW
{
    public static class WWLicense
    {
        // The stand-in needs no licence key; the call is accepted.
        public static void SetLicense(string license) { }
    }
}

namespace WW.Cad.Base
{
    public class DxfException : Exception
    {
        public DxfException(string message) : base(message) => Messages = new List<string> { message };
        public IList<string> Messages { get; }
    }
}

namespace WW.Drawing { internal static class Namespace { } }
namespace WW.Drawing.Svg { internal static class Namespace { } }
namespace WW.Cad.Drawing.Autocad { internal static class Namespace { } }
