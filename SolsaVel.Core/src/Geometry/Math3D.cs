using System;
using SolsaVel.Core.Utilities;
using System.Numerics;
using SkiaSharp;

namespace SolsaVel.Core.Geometry;

// ReSharper disable once InconsistentNaming
public static class Math3D
{
    public static float[] ToArray(this Matrix4x4 matrix, bool flipYAxis = false)
    {
        // The array keeps Matrix4x4's memory order. flipYAxis negates only the Y translation, M42.
        return new[]
        {
            matrix.M11, matrix.M12, matrix.M13, matrix.M14, // column one
            matrix.M21, matrix.M22, matrix.M23, matrix.M24, // column two
            matrix.M31, matrix.M32, matrix.M33, matrix.M34, // column three
            matrix.M41, flipYAxis ? -matrix.M42 : matrix.M42, matrix.M43, matrix.M44 // column four
        };
    } 
    
    public static SKMatrix ToSKMatrix(this Matrix4x4 matrix)
    {
        // A matrix that cannot be decomposed yields Identity.
        if (!Matrix4x4.Decompose(matrix, out _, out var rotation, out _)) return SKMatrix.Identity;

        /* To find the position after applying the matrix,
         * we only need to worry about the first column and the last:
         *    
         *          Transposed
         *            |    /
         *          m11  m21  m41  x        mx
         *          m12  m22  m42  y    =   my
         *          m13  m23  m43  z        m1
         *          m14  m24  m34  1        m1
         *          
         * 
         * Where:
         *  mx is the new horizontal position
         *  my is the new vertical position
         *  m1 is a scalar of the perspective - we can ignore this (1, because we're not in perspective yet)
         *  x, y and z, are the starting horizontal, vertical and depth co-ordinates, respectively
         *  mxy is the value row of the matrix to work with
         *  
         * This is the formula for the above transformation:
         * (x * m11) + (y * m21) + (z * m41) = mx
         * (x * m12) + (y * m22) + (z * m42) = my
         * 
         * ..and we're mostly only interested in the first 2 columns and all rows from the first because it doesn't change.
         */
        var arr = matrix.ToArray(true);

        // FromColumnMajor reads each row of the row-vector Matrix4x4 as a column. This gives the
        // transposed, column-vector form.
        var sk = SKMatrix44.FromColumnMajor(arr);
        
        // The 3x3 2D part of the 4x4.
        var out1 = sk.Matrix;
        // PreConcat applies this rotation to points before the matrix itself.
        out1 = out1.PreConcat(SKMatrix.CreateRotation(-rotation.Roll() * 2f));


        return out1;
    }

    /// <summary>
    /// Shortest-arc formula, not normalized. Equal unit vectors give (0, 0, 0, 2), and opposite
    /// vectors give the zero quaternion.
    /// </summary>
    public static Quaternion AngleBetweenVectors(Vector3 a, Vector3 b)
    {
        return new Quaternion(Vector3.Cross(a, b), MathF.Sqrt(a.LengthSquared() * b.LengthSquared()) + Vector3.Dot(a, b));
    }
    public static float DegreeToRadians(float degree)
    {
        // 90 degrees gives about 1.5708.
        return degree * 0.0174532924F;
    }
    public static float DegreeToRadians(double degree)
    {
        return (float)(degree * 0.017453292519943295);
    }
    public static float RadiansToDegrees(float rads)
    {
        // 1.5708 radians gives about 90.
        return rads * 57.295776F;
    }
    // copying from here:
    // https://github.com/dotnet/runtime/blob/48410a5d4aeb3c4a2c5ed1f9a476bf0e673733c0/src/libraries/System.Private.CoreLib/src/System/Numerics/Matrix4x4.cs#L1288
    public static void CopyInto(this Matrix4x4 matrix, ref Matrix4x4 target)
    {
        target.M11 = matrix.M11;
        target.M12 = matrix.M12;
        target.M13 = matrix.M13;
        target.M14 = matrix.M14;
        target.M21 = matrix.M21;
        target.M22 = matrix.M22;
        target.M23 = matrix.M23;
        target.M24 = matrix.M24;
        target.M31 = matrix.M31;
        target.M32 = matrix.M32;
        target.M33 = matrix.M33;
        target.M34 = matrix.M34;
        target.M41 = matrix.M41;
        target.M42 = matrix.M42;
        target.M43 = matrix.M43;
        target.M44 = matrix.M44;
    }

    public static Matrix4x4 Clone(this Matrix4x4 matrix)
    {
        return new Matrix4x4(matrix.M11, matrix.M12, matrix.M13, matrix.M14,
            matrix.M21, matrix.M22, matrix.M23, matrix.M24,
            matrix.M31, matrix.M32, matrix.M33, matrix.M34,
            matrix.M41, matrix.M42, matrix.M43, matrix.M44);
    }
    
    /// <summary>
    /// Writes in Matrix4x4's memory order, the same as ToArray without flipYAxis. A null array
    /// throws at the Length check.
    /// </summary>
    public static void CopyInto(this Matrix4x4 matrix, ref float[] array)
    {
        if(array.Length != 16)
            throw new ArgumentException($"Matrix4x4 Marshall needs a destination array of size 16, found {array.Length}");

        int i = 0;
        array[i++] = matrix.M11;
        array[i++] = matrix.M12;
        array[i++] = matrix.M13;
        array[i++] = matrix.M14;
        array[i++] = matrix.M21;
        array[i++] = matrix.M22;
        array[i++] = matrix.M23;
        array[i++] = matrix.M24;
        array[i++] = matrix.M31;
        array[i++] = matrix.M32;
        array[i++] = matrix.M33;
        array[i++] = matrix.M34;
        array[i++] = matrix.M41;
        array[i++] = matrix.M42;
        array[i++] = matrix.M43;
        array[i] = matrix.M44;
    }

    public static Matrix4x4 CreateTRS(Vector3 translation, Quaternion rotation, Vector3 scale)
    {
        // Each scaled axis is turned by rotation and stored as a row. The result scales, then
        // rotates, then translates, like Scale * Rotation * Translation. The rows are pure
        // rotations of the scaled axes only when rotation is unit length.
        Vector4 col1 = new(Vector3.Transform(new Vector3(scale.X, 0.0f, 0.0f), rotation), 0.0f);
        Vector4 col2 = new(Vector3.Transform(new Vector3(0.0f, scale.Y, 0.0f), rotation), 0.0f);
        Vector4 col3 = new(Vector3.Transform(new Vector3(0.0f, 0.0f, scale.Z), rotation), 0.0f);
        Vector4 col4 = new(translation, 1.0f);
        
        var mat = Matrix4x4.Identity;

        mat.M11 = col1.X;
        mat.M12 = col1.Y;
        mat.M13 = col1.Z;
        mat.M14 = col1.W;
        mat.M21 = col2.X;
        mat.M22 = col2.Y;
        mat.M23 = col2.Z;
        mat.M24 = col2.W;
        mat.M31 = col3.X;
        mat.M32 = col3.Y;
        mat.M33 = col3.Z;
        mat.M34 = col3.W;
        mat.M41 = col4.X;
        mat.M42 = col4.Y;
        mat.M43 = col4.Z;
        mat.M44 = col4.W;
        
        return mat;
    }

    public static Matrix4x4 CreateLookAt(Vector3 position, Vector3 target, Vector3 upVector)
    {
        CreateLookAt(ref position, ref target, ref upVector, out var result);
        return result;
    }

    /// <summary>
    /// Right-handed: vector3 points from target back to the camera, so the view looks down -Z. A
    /// position equal to target, or an up vector parallel to the view, normalizes a zero vector and
    /// fills the result with NaN.
    /// </summary>
    public static void CreateLookAt(ref Vector3 position, ref Vector3 target, ref Vector3 upVector, out Matrix4x4 result)
    {
        Vector3 vector3 = Vector3.Normalize(position - target);
        Vector3 vector1 = Vector3.Normalize(Vector3.Cross(upVector, vector3));
        Vector3 vector2 = Vector3.Cross(vector3, vector1);
        result = Matrix4x4.Identity;
        result.M11 = vector1.X;
        result.M12 = vector2.X;
        result.M13 = vector3.X;
        result.M14 = 0.0f;
        result.M21 = vector1.Y;
        result.M22 = vector2.Y;
        result.M23 = vector3.Y;
        result.M24 = 0.0f;
        result.M31 = vector1.Z;
        result.M32 = vector2.Z;
        result.M33 = vector3.Z;
        result.M34 = 0.0f;
        // The translation row is each axis dotted with position and negated, which moves the
        // camera to the origin.
        result.M41 = -Vector3.Dot(vector1, position);
        result.M42 = -Vector3.Dot(vector2, position);
        result.M43 = -Vector3.Dot(vector3, position);
        result.M44 = 1f;
    }
    
}
