/*
 * Point record in which xyz and ypr start as zeros and quat starts as 1, 0, 0, 0, the scalar-first
 * identity quaternion.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Database;
using SolsaVel.Core.Database.Models;

namespace SolsaVel.Core.Services
{
    class MoasureCADPoint
    {
        internal double[] xyz = new double[3];
        internal double[] quat = new double[] { 1, 0, 0, 0 };
        internal double[] ypr = new double[3];

    }
}
