/*
 * A JSON array of features deserializes straight into this list subclass.
 */
using System.Collections.Generic;
using SolsaVel.Core.Api.Models;

namespace SolsaVel.Core.Api.Requests
{
    public class PostGetFeaturesResponse : List<BravodexFeature>
    {
    }
}
