/*
 * A mutable value type that pairs a 3D position with a normal and a snapping mode. The readonly
 * getters let the properties be read on readonly instances without a defensive copy.
 */
using System.Numerics;

namespace SytaRia.Model;

public struct Anchor
{
    private Vector3 m_xyz;
    private Vector3 m_normal;
    private AnchorPosition m_position;

    public Vector3 XYZ
    {
        readonly get => m_xyz;
        set => m_xyz = value;
    }

    public Vector3 Normal
    {
        readonly get => m_normal;
        set => m_normal = value;
    }

    public AnchorPosition Position
    {
        readonly get => m_position;
        set => m_position = value;
    }

    public enum AnchorPosition
    {
        SnapToSurface,
        SnapToMidPointSurface
    }
}
