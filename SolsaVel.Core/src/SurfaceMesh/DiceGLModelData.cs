/*
 * Defines a fixed triangle mesh of sixty vertices, read as twenty consecutive triples, then runs
 * the base model's Build step and derives Size from the resulting Bounds. The vertices use twelve
 * distinct points, each at distance 1 from the origin, so the mesh fits inside a unit sphere.
 */
using System;
using System.Numerics;

namespace SolsaVel.Core.SurfaceMesh
{
    /// <summary>
    /// Adds no fields of its own; it only fills the inherited Vertices and Size.
    /// </summary>
    public class DiceGLModelData : GLModelData
    {
        /// <summary>
        /// The points are two poles, at z = -1 and z = 1, plus two rings of five points at z =
        /// -0.447215 and z = 0.447215. For example, 0.7236² + 0.52572² + 0.447215² ≈ 0.5236 +
        /// 0.2764 + 0.2 = 1, and the other ring coordinates sum the same way.
        /// </summary>
        public DiceGLModelData()
        {
            // Triangles are not indexed, so each shared corner is repeated in every triangle that
            // uses it. The first five triangles fan around the bottom pole (0, 0, -1), the next
            // ten join the lower ring to the upper ring, and the last five fan around the top pole
            // (0, 0, 1). Keep the count a multiple of three: each group of three entries is one
            // face, and moving an entry across a group boundary corrupts two faces.
            this.Vertices = new Vector3[]
            {
                new Vector3 { X = -0.276385f, Y = -0.85064f, Z = -0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = -1f },
                new Vector3 { X = 0.7236f, Y = -0.52572f, Z = -0.447215f},
                new Vector3 { X = 0.7236f, Y = -0.52572f, Z = -0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = -1f },
                new Vector3 { X = 0.7236f, Y = 0.52572f, Z = -0.447215f},

                new Vector3 { X = -0.894425f, Y = 0, Z = -0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = -1f },
                new Vector3 { X = -0.276385f, Y = -0.85064f, Z = -0.447215f},

                new Vector3 { X = -0.276385f, Y = 0.85064f, Z = -0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = -1f },
                new Vector3 { X = -0.894425f, Y = 0f, Z = -0.447215f},

                new Vector3 { X = 0.7236f, Y = 0.52572f, Z = -0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = -1f },
                new Vector3 { X = -0.276385f, Y = 0.85064f, Z = -0.447215f},

                new Vector3 { X = 0.7236f, Y = -0.52572f, Z = -0.447215f},
                new Vector3 { X = 0.7236f, Y = 0.52572f, Z = -0.447215f},
                new Vector3 { X = 0.894425f, Y = 0, Z = 0.447215f},

                new Vector3 { X = -0.276385f, Y = -0.85064f, Z = -0.447215f},
                new Vector3 { X = 0.7236f, Y = -0.52572f, Z = -0.447215f},
                new Vector3 { X = 0.276385f, Y = -0.85064f, Z = 0.447215f},

                new Vector3 { X = -0.894425f, Y = 0f, Z = -0.447215f},
                new Vector3 { X = -0.276385f, Y = -0.85064f, Z = -0.447215f},
                new Vector3 { X = -0.7236f, Y = -0.52572f, Z = 0.447215f},

                new Vector3 { X = -0.276385f, Y = 0.85064f, Z = -0.447215f},
                new Vector3 { X = -0.894425f, Y = 0f, Z = -0.447215f},
                new Vector3 { X = -0.7236f, Y = 0.52572f, Z = 0.447215f},

                new Vector3 { X = 0.7236f, Y = 0.52572f, Z = -0.447215f},
                new Vector3 { X = -0.276385f, Y = 0.85064f, Z = -0.447215f},
                new Vector3 { X = 0.276385f, Y = 0.85064f, Z = 0.447215f},

                new Vector3 { X = 0.894425f, Y = 0f, Z = 0.447215f},
                new Vector3 { X = 0.276385f, Y = -0.85064f, Z = 0.447215f},
                new Vector3 { X = 0.7236f, Y = -0.52572f, Z = -0.447215f},

                new Vector3 { X = 0.276385f, Y = -0.85064f, Z = 0.447215f},
                new Vector3 { X = -0.7236f, Y = -0.52572f, Z = 0.447215f},
                new Vector3 { X = -0.276385f, Y = -0.85064f, Z = -0.447215f},

                new Vector3 { X = -0.7236f, Y = -0.52572f, Z = 0.447215f},
                new Vector3 { X = -0.7236f, Y = 0.52572f, Z = 0.447215f},
                new Vector3 { X = -0.894425f, Y = 0f, Z = -0.447215f},
                
                new Vector3 { X = -0.7236f, Y = 0.52572f, Z = 0.447215f},
                new Vector3 { X = 0.276385f, Y = 0.85064f, Z = 0.447215f},
                new Vector3 { X = -0.276385f, Y = 0.85064f, Z = -0.447215f},

                new Vector3 { X = 0.276385f, Y = 0.85064f, Z = 0.447215f},
                new Vector3 { X = 0.894425f, Y = 0f, Z = 0.447215f},
                new Vector3 { X = 0.7236f, Y = 0.52572f, Z = -0.447215f},

                new Vector3 { X = 0.276385f, Y = -0.85064f, Z = 0.447215f},
                new Vector3 { X = 0.894425f, Y = 0f, Z = 0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = 1f },

                new Vector3 { X = -0.7236f, Y = -0.52572f, Z = 0.447215f},
                new Vector3 { X = 0.276385f, Y = -0.85064f, Z = 0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = 1f },

                new Vector3 { X = -0.7236f, Y = 0.52572f, Z = 0.447215f},
                new Vector3 { X = -0.7236f, Y = -0.52572f, Z = 0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = 1f },

                new Vector3 { X = 0.276385f, Y = 0.85064f, Z = 0.447215f},
                new Vector3 { X = -0.7236f, Y = 0.52572f, Z = 0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = 1f },

                new Vector3 { X = 0.894425f, Y = 0f, Z = 0.447215f},
                new Vector3 { X = 0.276385f, Y = 0.85064f, Z = 0.447215f},
                new Vector3 { X = 0f, Y = 0f, Z = 1f },
            };

            // Size on the next line is taken from Bounds as it stands after this call.
            this.Build();
            // Size is the largest Bounds component. ModelMatrices.Reset multiplies it by 0.75 to
            // place the camera, so changing it changes the starting camera distance.
            this.Size = Math.Max(Bounds.X, Math.Max(Bounds.Y, Bounds.Z));
        }
    }
}
