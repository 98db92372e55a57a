/*
 * Static helpers for rotation math on plain double arrays: quaternions are four entries with the
 * scalar first, vectors three entries, and matrices double[,]. The basic operations (products,
 * conjugates, norms, dot and cross products) feed the builders above them: RotationBetween,
 * QuaternionFromVectorAndYaw, ApplyYawRotation and QuaternionFromDownAndYaw assemble orientations
 * from a measured vector and a yaw, while Slerp, IntegrateRotation and the trapezium helpers step
 * orientations and positions. The class keeps no state besides its static constants, and no method
 * writes into its arguments; results are new arrays, except that FindExtremePoints returns
 * elements of its list. Few methods check array lengths, so callers must pass the sizes each loop
 * reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;

namespace BravaFen
{
    static class QuaternionMath
    {
        // quaternions
        public const double RadToDeg = 57.29577951308232;
        /// <summary>
        /// Compared against the length of the y and z parts of a unit vector, sqrt(1 - x²); a value
        /// below 0.16 means the vector lies within asin(0.16), about 9.2°, of the ±x axis, the case
        /// IsNearVertical reports and the vector builders steer around.
        /// </summary>
        public const double TiltThreshold = 0.16;
        public const double ThirtyDegreesRad = 0.5235987755982988;
        /// <summary>
        /// Static initializers run in text order, so OneOverRoot2 must stay above HalfTurnXY;
        /// placed below it, HalfTurnXY would be built from 0. These arrays are shared mutable
        /// instances, so writing into one changes it for every later caller.
        /// </summary>
        public static double OneOverRoot2 = 1 / Math.Sqrt(2);
        /// <summary>
        /// Pure quaternion for a half turn about (1,1,0)/√2, which maps x to y, y to x and z to -z;
        /// ConjugateSandwich relies on that.
        /// </summary>
        public static double[] HalfTurnXY = { 0, OneOverRoot2, OneOverRoot2, 0 };
        public static double[] UnitYQuaternion = { 0, 0, 1, 0 };

        public static double[] UnitZVector = { 0, 0, 1 };
        public static double[] UnitYVector = { 0, 1, 0 };

        /// <summary>
        /// Euclidean length over however many entries the array has, so it serves 3-vectors and
        /// quaternions alike; an empty array gives 0.
        /// </summary>
        public static double Norm(double[] data)
        {
            int n = data.Length;
            double sumSq = 0;
            for (int i = 0; i < n; i++)
            {
                sumSq += Math.Pow(data[i], 2);
            }
            return Math.Sqrt(sumSq);
        }

        /// <summary>
        /// Divides each entry by Norm; a zero-length input gives 0/0, so every entry becomes NaN,
        /// which is why RotationBetween checks Norm before calling it.
        /// </summary>
        public static double[] Normalize(double[] data)
        {
            int n = data.Length;
            double dataMag = Norm(data);
            double[] result = new double[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = data[i] / dataMag;
            }
            return result;
        }

        /// <summary>
        /// Reads only the first four entries of each input.
        /// </summary>
        public static double[] Add(double[] qA, double[] qB)
        {
            double[] result = new double[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = qA[i] + qB[i];
            }
            return result;
        }

        /// <summary>
        /// Returns qA - qB, or -qA - qB when the plain difference has the larger norm, since q and -q
        /// are the same rotation and the shorter of the two differences is wanted.
        /// </summary>
        public static double[] Difference(double[] qA, double[] qB)
        {
            // When both norms are equal the plain difference is kept, since the test is strict.
            // Example: qA = (1,0,0,0) and qB = (-1,0,0,0) give qA - qB = (2,0,0,0) with norm 2
            // against a sum of norm 0, so the result becomes -qA - qB = (0,0,0,0).
            double[] result = new double[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = qA[i] - qB[i];
            }
            if (Norm(result) > Norm(Add(qA, qB)))
            {
                for (int i = 0; i < 4; i++)
                {
                    result[i] = -qA[i] - qB[i];
                }
            }
            return result;
        }

        public static double[] Multiply(double[] qA, double[] qB)
        {
            // Hamilton product qA·qB; it does not commute, so RotateVector and the builders below
            // depend on the operand order they pass.
            return new double[] { // order of output: s, x, y, z - from https://en.wikipedia.org/wiki/Quaternion (26/7)
                    qA[0] * qB[0] - qA[1] * qB[1] - qA[2] * qB[2] - qA[3] * qB[3],
                    qA[0] * qB[1] + qA[1] * qB[0] + qA[2] * qB[3] - qA[3] * qB[2],
                    qA[0] * qB[2] - qA[1] * qB[3] + qA[2] * qB[0] + qA[3] * qB[1],
                    qA[0] * qB[3] + qA[1] * qB[2] - qA[2] * qB[1] + qA[3] * qB[0]
                };
        }

        public static double[] Conjugate(double[] q)
        {
            // Negates the vector part; for a unit quaternion this is its inverse, which is how
            // RotateVector and ConjugateSandwich use it.
            double[] result = new double[4];
            result[0] = q[0];
            for (int i = 1; i <= 3; i++)
            {
                result[i] = -q[i];
            }
            return result;
        }

        public static double GetAngle(double[] q)
        {
            // Angle 2·acos(s) of the normalized input, in radians from 0 to 2π; a negative scalar
            // gives more than π, so q and -q give angles that add to 2π. Example: s = 0.7071 gives
            // π/2.
            double[] qNorm = Normalize(q);
            return 2 * Math.Acos(qNorm[0]);
        }

        public static double[] Divide(double[] qA, double[] qB)
        {
            // Computes conj(qA)·qB divided by the squared norm of qA, that is qA⁻¹·qB; qBMag ends
            // up holding the squared norm of qA. A zero qA divides by zero and yields NaN or
            // infinite entries.
            double[] result = new double[4];
            double qBMag = 0;
            for (int i = 0; i < 4; i++)
            {
                qBMag += Math.Pow(qA[i], 2);
            }
            result[0] = qA[0] * qB[0] + qA[1] * qB[1] + qA[2] * qB[2] + qA[3] * qB[3];
            result[1] = qA[0] * qB[1] - qA[1] * qB[0] - qA[2] * qB[3] + qA[3] * qB[2];
            result[2] = qA[0] * qB[2] + qA[1] * qB[3] - qA[2] * qB[0] - qA[3] * qB[1];
            result[3] = qA[0] * qB[3] - qA[1] * qB[2] + qA[2] * qB[1] - qA[3] * qB[0];
            for (int i = 0; i < 4; i++)
            {
                result[i] = result[i] / qBMag;
            }
            return result;
        }

        public static double AngleBetween(double[] u1, double[] u2)
        {
            // Takes the absolute dot product so q and -q count as the same rotation, and caps it
            // at 1 because rounding can push unit inputs slightly above; the result lies in 0 to
            // π. Example: identity against (0.7071,0,0,0.7071) gives dot 0.7071 and 2·acos(0.7071)
            // = π/2.
            return Math.Acos(Math.Min(Math.Abs(Dot4(u1, u2)), 1)) * 2;
        }

        public static double[] DivideByScalar(double[] q, double s)
        {
            // Reads and writes exactly four entries; s = 0 gives infinite or NaN entries.
            double[] result = new double[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = q[i] / s;
            }
            return result;
        }

        public static double Dot4(double[] q1, double[] q2)
        {
            double result = 0;
            for (int i = 0; i < 4; i++)
            {
                result += q1[i] * q2[i];
            }
            return result;
        }

        /// <summary>
        /// Returns the unit quaternion that turns v1's direction onto v2's. verticalRefOverride
        /// picks what a zero-length input yields: a NaN quaternion when true, identity when false.
        /// Inputs within 0.999999 of parallel give identity and within that of antiparallel a half
        /// turn.
        /// </summary>
        public static double[] RotationBetween(double[] v1, double[] v2, bool verticalRefOverride = true)
        {
            if (Norm(v1) == 0 || Norm(v2) == 0)
            {
                if (verticalRefOverride == true)
                {
                    return new double[] { double.NaN, double.NaN, double.NaN, double.NaN };
                }
                else
                {
                    return new double[] { 1, 0, 0, 0 };
                }
            }

            double[] v1Unit = Normalize(v1);
            double[] v2Unit = Normalize(v2);

            double v1Dotv2 = Dot(v1Unit, v2Unit);
            double[] result = new double[4];
            if (v1Dotv2 > 0.999999) // basically same vector
            {
                return new double[] { 1, 0, 0, 0 };
            }
            if (v1Dotv2 < -0.999999) // opposite vetor
            {
                // For antiparallel vectors this returns a half turn about an axis perpendicular to
                // v1, which is z when v1 is perpendicular to z.
                double[] halfTurnAxis = SubtractVectors(UnitZVector, ScaleVector(v1Unit, v1Unit[2]));
                // z minus its part along v1 has length sqrt(1 - v1z²), which falls below 0.5 once
                // v1 is within 30° of ±z; x is then used instead, and its remainder is at least
                // sqrt(0.75) ≈ 0.87 because v1x² < 0.25 there.
                if (Norm(halfTurnAxis) < 0.5)
                {
                    halfTurnAxis = SubtractVectors(new double[] { 1, 0, 0 }, ScaleVector(v1Unit, v1Unit[0]));
                }
                halfTurnAxis = Normalize(halfTurnAxis);
                return new double[] { 0, halfTurnAxis[0], halfTurnAxis[1], halfTurnAxis[2] };
            }
            // The general case builds (1 + cosθ, sinθ·n) from the dot and cross products;
            // normalizing gives (cos θ/2, sin θ/2·n) with no trig calls. Example: v1 = x, v2 = y
            // give (1,0,0,1), normalized to (0.7071,0,0,0.7071), a quarter turn about z.
            double[] v1Crossv2 = Cross(v1Unit, v2Unit);
            for (int i = 0; i < 3; i++)
            {
                result[1 + i] = v1Crossv2[i];
            }
            result[0] = 1 + v1Dotv2;

            if (Norm(result) == 0 && verticalRefOverride == false)
            {
                result[0] = 1;
                result[1] = 0;
                result[2] = 0;
                result[3] = 0;
            }
            else
            {
                result = Normalize(result);
            }
            return result;
        }

        public static double Dot(double[] vec1, double[] vec2)
        {
            // Loops over vec1's length, so vec2 must be at least as long; Dot4 is the fixed
            // four-entry form used for quaternions.
            double result = 0;
            for (int i = 0; i < vec1.Length; i++)
            {
                result += vec1[i] * vec2[i];
            }
            return result;
        }

        public static double[] Cross(double[] vec1, double[] vec2)
        {
            // Right-handed cross product; only the first three entries of each input are read.
            return new double[] {
                        vec1[1] * vec2[2] - vec1[2] * vec2[1],
                        vec1[2] * vec2[0] - vec1[0] * vec2[2],
                        vec1[0] * vec2[1] - vec1[1] * vec2[0]
                    };
        }

        public static double[] ToAxisAngle(double[] q)
        {
            // Returns [ax, ay, az, angle], angle last, unlike the scalar-first quaternion layout.
            // sin holds 1/sqrt(1 - s²), so dividing by it scales the vector part by one common
            // factor that the later normalization removes; the axis is the direction of q's vector
            // part. Expects a unit q: at s = ±1 the vector part is zero and the axis comes out
            // NaN.
            double[] result = new double[4];
            result[3] = 2 * Math.Acos(q[0]);
            double sin = 1 / Math.Sqrt(1 - q[0] * q[0]);
            result[0] = q[1] / sin;
            result[1] = q[2] / sin;
            result[2] = q[3] / sin;
            double mag = Norm(new double[] { result[0], result[1], result[2] });
            result[0] /= mag;
            result[1] /= mag;
            result[2] /= mag;
            return result;
        }

        public static double[] FromAxisAngle(double[] axis, double angle)
        {
            // Builds (cos(angle/2), axis·sin(angle/2)) with angle in radians and normalizes it;
            // the axis should be unit length, because with any other length the normalization
            // keeps its direction but changes the angle. Example: axis z and π/2 give
            // (0.7071,0,0,0.7071).
            double[] result = new double[4];
            double halfAngle = angle / 2;
            result[0] = Math.Cos(halfAngle);
            result[1] = axis[0] * Math.Sin(halfAngle);
            result[2] = axis[1] * Math.Sin(halfAngle);
            result[3] = axis[2] * Math.Sin(halfAngle);
            return Normalize(result);
        }

        public static double[] AlignToVector(double[] deltaAxisAngle, double[] vec)
        {
            // deltaAxisAngle is read as a quaternion by ToAxisAngle. The method keeps only the
            // part of the rotation axis along vec and normalizes an array whose first entry is the
            // angle itself, in radians, and whose other entries are that projection; when the axis
            // points against vec every entry is negated.
            double[] q = ToAxisAngle(deltaAxisAngle);
            double[] axis = { q[0], q[1], q[2] };
            vec = Normalize(vec);
            double dot = Dot(axis, vec);
            double[] projection = Project(axis, vec);
            double[] management = Normalize(new double[] { q[3], projection[0], projection[1], projection[2] });
            if (dot < 0) // maintain earlier handedness
            {
                for (int i = 0; i < 4; i++)
                {
                    management[i] = -management[i];
                }
            }
            return management;
        }

        public static double[] Slerp(double[] q1, double[] q2, double f)
        {
            // Works on normalized copies, so the inputs need not be unit length; f below 0.0001 or
            // above 0.9999 returns the matching endpoint directly.
            double[] q1Unit = Normalize(q1);
            double[] q2Unit = Normalize(q2);
            if (f < 0.0001)
            {
                return q1Unit;
            }
            if (f > 0.9999)
            {
                return q2Unit;
            }
            double dot = Dot4(q1Unit, q2Unit);
            // A negative dot puts the two on opposite hemispheres; flipping q1, which is the same
            // rotation, makes the path take the shorter arc.
            if (dot < 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    q1Unit[i] = -q1Unit[i];
                }
                dot = -dot;
            }
            double omega, sOmega;
            // Above 0.99995 the angle is so small that sin(ω) is near zero, so plain linear
            // weights 1 - f and f are used instead of dividing by it; the result is not
            // renormalized and its norm can be slightly below 1.
            if (dot > 0.99995)
            {
                omega = 1 - f;
                sOmega = f;
            }
            else
            {
                // omega and sOmega are reused as the weights of q1 and q2. Example: identity to
                // (0.7071,0,0,0.7071) at f = 0.5 gives dot 0.7071, ω0 = π/4, both weights
                // sin(π/8)/0.7071 ≈ 0.5412, and the result (0.9239,0,0,0.3827), a 45° turn about
                // z.
                sOmega = Math.Sqrt(1 - dot * dot);
                double omega0 = Math.Atan2(sOmega, dot);
                double inverseSinOmega = 1 / sOmega;
                omega = Math.Sin((1 - f) * omega0) * inverseSinOmega;
                sOmega = Math.Sin(f * omega0) * inverseSinOmega;
            }
            double[] result = { omega * q1Unit[0] + sOmega * q2Unit[0],
                                        omega * q1Unit[1] + sOmega * q2Unit[1],
                                        omega * q1Unit[2] + sOmega * q2Unit[2],
                                        omega * q1Unit[3] + sOmega * q2Unit[3]};

            return result;
        }

        public static double[] RotateVector(double[] v, double[] q, bool rightToLeftOrder = false)
        {
            // Embeds v as the pure quaternion (0, v) and returns the vector part of q·v·q* by
            // default or of q*·v·q when rightToLeftOrder is true, which for a unit q rotates by q
            // or by its inverse. q is not normalized, so a non-unit q also scales the result by
            // |q|². Example: q = (0.7071,0,0,0.7071) and v = (1,0,0) give (0,1,0) by default and
            // (0,-1,0) otherwise.
            double[] qC = new double[4];
            qC[0] = q[0];
            for (int i = 1; i < 4; i++)
            {
                qC[i] = -q[i];
            }

            double[] quatVector = new double[4];
            quatVector[0] = 0;
            for (int i = 1; i < 4; i++)
            {
                quatVector[i] = (v[i - 1]);
            }

            double[] result;
            if (rightToLeftOrder == false)
            {
                double[] temp = Multiply(quatVector, qC);
                result = Multiply(q, temp);
            }
            else
            {
                double[] temp = Multiply(quatVector, q);
                result = Multiply(qC, temp);
            }

            double[] finalResult = new double[3];
            for (int i = 0; i < 3; i++)
            {
                finalResult[i] = result[i + 1];
            }
            return finalResult;
        }

        public static double[] AddVectors(double[] A, double[] B)
        {
            // Length comes from A, so B must have at least as many entries; SubtractVectors,
            // ScaleVector and DivideVector follow the same rule.
            int elmntCount = A.Length;
            double[] result = new double[elmntCount];

            for (int i = 0; i < elmntCount; i++)
            {
                result[i] = A[i] + B[i];
            }

            return result;
        }

        public static double[] SubtractVectors(double[] A, double[] B)
        {
            int elmntCount = A.Length;
            double[] result = new double[elmntCount];

            for (int i = 0; i < elmntCount; i++)
            {
                result[i] = A[i] - B[i];
            }

            return result;
        }

        public static double Distance(double[] A, double[] B)
        {
            // Mismatched lengths return NaN rather than throwing.
            if (A.Length != B.Length)
            {
                return double.NaN;
            }
            int elmntCount = A.Length;
            double sumSq = 0;
            for (int i = 0; i < elmntCount; i++)
            {
                double temp = A[i] - B[i];
                sumSq += temp * temp;
            }
            return Math.Sqrt(sumSq);

        }

        public static double[] ScaleVector(double[] R, double s)
        {
            int elmntCount = R.Length;
            double[] result = new double[elmntCount];

            for (int i = 0; i < elmntCount; i++)
            {
                result[i] = R[i] * s;
            }

            return result;
        }

        public static double[] DivideVector(double[] A, double s)
        {
            int elmntCount = A.Length;
            double[] result = new double[elmntCount];

            for (int i = 0; i < elmntCount; i++)
            {
                result[i] = A[i] / s;
            }

            return result;
        }

        public static double[] Project(double[] A, double[] B)
        {
            // Returns the component of A along B's direction, (A·b̂)·b̂, so B's length does not
            // matter; a zero B normalizes to NaN and the whole result is NaN.
            double[] bUnit = Normalize(B);
            double[] aUnit = Normalize(A);
            double bDotA = Dot(A, bUnit);
            int n = A.Length;
            double[] result = new double[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = bDotA * bUnit[i];
            }
            return result;
        }

        public static double[] Reject(double[] A, double[] B)
        {
            // The result is normalized to a unit vector; A parallel to B gives a
            // zero vector and then NaN.
            double[] A_on_B = Project(Normalize(A), B);
            return Normalize(SubtractVectors(Normalize(A), A_on_B));
        }

        public static double AngleAtVertex(double[] core, double[] A, double[] B)
        {
            // Angle in radians at core between the rays to A and B, from the normalized dot
            // product of the two offsets; if A or B equals core that offset has zero length and
            // the result is NaN.
            var S1 = SubtractVectors(A, core);
            var S2 = SubtractVectors(B, core);
            return Math.Acos(Dot(S1, S2) / (Norm(S1) * Norm(S2)));
        }

        public static double[] MultiplyMatrixVector(this double[,] a, double[] b)
        {
            // rowCount is the number of rows in output (and input a, where a is a matrix)
            // colCount is the number of columns in output (and input b, where b is vector)
            // commonCount is the number of columns in A and rows in B
            // NB: fastest to iterate over rows of first, then columns of second, then within "common". 
            var aLen = a.GetLength(0); // number of rows (output)
            var bLen = a.GetLength(1); // number of columns in row
            var cLen = b.Length; // number columns in output

            if (bLen != cLen) // check compatibility
            {
                throw new Exception("Inner dimension of multiply are not equal.");
            }

            var c = new double[aLen]; // output
            for (var i = 0; i < aLen; i++)
            {
                for (var k = 0; k < bLen; k++)
                {
                    c[i] += a[i, k] * b[k];
                }
            }
            return c;
        }

        public static double[,] MultiplyMatrices(this double[,] a, double[,] b)
        {
            // rowCount is the number of rows in output (and input a, where a is a matrix)
            // colCount is the number of columns in output (and input b, where b is vector)
            // commonCount is the number of columns in A and rows in B
            // NB: fastest to iterate over rows of first, then columns of second, then within "common". 
            var aRows = a.GetLength(0);
            var aCol = a.GetLength(1);
            var bRows = b.GetLength(0);
            var bCol = b.GetLength(1);
            if (aCol != bRows)
            {
                throw new Exception("Inner dimension of multiply are not equal.");
            }

            var c = CreateMatrix(aRows, bCol);
            for (var i = 0; i < aRows; i++)
            {
                for (var j = 0; j < bCol; j++)
                {
                    for (var k = 0; k < aCol; k++)
                    {
                        c[i, j] += (a[i, k] * b[k, j]);
                    }
                }
            }
            return c;
        }
        public static double[,] CreateMatrix(int rows, int cols)
        {
            // Returns a zero-filled rows×cols matrix for the other matrix helpers to accumulate
            // into.
            double[,] result = new double[rows, cols];

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    result[i, j] = 0;
                }
            }
            return result;
        }

        public static double[,] AddMatrices(double[,] A, double[,] B)
        {
            // Throws unless both shapes match exactly.
            var rowsA = A.GetLength(0);
            var colsA = A.GetLength(1);
            var rowsB = B.GetLength(0);
            var colsB = B.GetLength(1);

            if ((colsA != colsB) || (rowsA != rowsB))
            {
                throw new Exception("Matrices are not addable");
            }
            double[,] result = CreateMatrix(rowsA, colsA);

            for (int i = 0; i < rowsA; i++)
            {
                for (int j = 0; j < colsA; j++)
                {
                    result[i, j] = A[i, j] + B[i, j];
                }
            }

            return result;
        }

        public static double[,] Transpose(double[,] A)
        {
            // A rows×cols input gives a cols×rows result.
            var rows = A.GetLength(0);
            var cols = A.GetLength(1);
            double[,] result = CreateMatrix(cols, rows);
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    result[j, i] = A[i, j];
                }
            }
            return result;
        }

        public static double[] GetGravityVector(double lat, double long_)
        {
            // From https://www.iacac.org.au/dimension-and-mass-traceability/linearcalibration/theory/gravity-and-geopotential/equations

            double a = 6.3781370e+6; // [m] equatorial radius
            double b = 6.35675231425e+6; // [m] polar radius
            double epsilon = 0.0818191908425; // Earth oblateness
            double f = 0.0033528106647474805;
            double GM = 3.986004418e14; // Wgs-84 geocentric constant of gravitation
            double omega = 7.292115e-5; // Wgs-84 geocentric angular rotation rate
            double rad2deg_l = 57.2958;

            // lat is taken in degrees and converted with 57.2958, a rounded form of RadToDeg.
            // long_ is used as given: it scales the first component and enters the third both
            // linearly and squared over a², while the second component is always 0. Example: lat =
            // 0 and long_ = 0 give (0, 0, 9.7803253359); lat = 90 and long_ = 0 give a third
            // component of about 9.8322.
            lat /= rad2deg_l; // degrees to radians

            double sinPhi2 = Math.Pow(Math.Sin(lat), 2);
            double gammaE = 9.7803253359 * (1 + 0.001931853 * sinPhi2) / Math.Sqrt(1 - epsilon * epsilon * sinPhi2);
            double[] gradE = { -8.08e-09 * long_ * Math.Sin(2 * lat), 0, gammaE * (1 - 2.0 / a * (1 + f * (1 - 2.0 * sinPhi2) + Math.Pow(omega, 2) * Math.Pow(a, 2) * b / GM) * long_ + (3 * Math.Pow(long_, 2)) / Math.Pow(a, 2)) };
            return gradE;
        }

        // converting euler angles to quaternion
        public static double[] EulerToQuaternion(double[] eulerAngle)
        {
            // Read from the formulas, eulerAngle[0] is the turn about z and eulerAngle[2] the turn
            // about x, the [yaw, pitch, roll] order QuaternionToEuler returns and ApplyYawRotation
            // fills; the local names halfroll and halfyaw run the other way. Angles are radians.
            // Example: (π/2, 0, 0) gives (0.7071, 0, 0, 0.7071), a quarter turn about z.
            double[] q = new double[4];
            double halfroll = eulerAngle[0] / 2;
            double halfpitch = eulerAngle[1] / 2;
            double halfyaw = eulerAngle[2] / 2;

            q[0] = Math.Cos(halfroll) * Math.Cos(halfpitch) * Math.Cos(halfyaw) + Math.Sin(halfroll) * Math.Sin(halfpitch) * Math.Sin(halfyaw);
            q[1] = Math.Cos(halfroll) * Math.Cos(halfpitch) * Math.Sin(halfyaw) - Math.Sin(halfroll) * Math.Sin(halfpitch) * Math.Cos(halfyaw);
            q[2] = Math.Cos(halfroll) * Math.Sin(halfpitch) * Math.Cos(halfyaw) + Math.Sin(halfroll) * Math.Cos(halfpitch) * Math.Sin(halfyaw);
            q[3] = Math.Sin(halfroll) * Math.Cos(halfpitch) * Math.Cos(halfyaw) - Math.Cos(halfroll) * Math.Sin(halfpitch) * Math.Sin(halfyaw);
            return q;
        }

        // converting quaternion to euler yaw-pitch-roll (EYP) - https://en.wikipedia.org/wiki/Conversion_between_quaternions_and_Euler_angles 
        public static double[] QuaternionToEuler(double[] q) // yaw-pitch-roll, radians
        {
            // Returns [yaw, pitch, roll] in radians for a unit q, with pitch from Asin and so
            // within -π/2 to π/2; away from pitch ±π/2, feeding the output to EulerToQuaternion
            // rebuilds q up to sign.
            return new double[] {
                Math.Atan2(2*(q[0]*q[3]+q[1]*q[2]) , 1-2*(Math.Pow(q[2],2)+Math.Pow(q[3],2))),
                    Math.Asin(2*(q[0]*q[2]-q[3]*q[1])),
                    Math.Atan2(2*(q[0]*q[1]+q[2]*q[3]),1-2*(Math.Pow(q[1],2)+Math.Pow(q[2],2)))
                };
        }

        // quaternion to rotation matrix
        // same as matrix form from wiki
        public static double[,] QuaternionToMatrix(double[] q)
        {
            // For a unit q this is the transpose of the matrix for the rotation RotateVector
            // applies by default, so MultiplyMatrixVector with it turns a vector by q's inverse,
            // while TransformVector matches RotateVector(v, q). The diagonal uses s² + x² - y² -
            // z² rather than 1 - 2(y² + z²), so a non-unit q scales every entry by |q|².
            return new double[,]
            {
                { Math.Pow(q[0],2) + Math.Pow(q[1],2) - Math.Pow(q[2],2) - Math.Pow(q[3],2), (2)*(q[1]*q[2] + q[3]*q[0]),  (2)*(q[1]*q[3] - q[2]*q[0]) },
                { (2)*(q[1]*q[2] - q[3]*q[0]), Math.Pow(q[0],2) - Math.Pow(q[1],2) + Math.Pow(q[2],2) - Math.Pow(q[3],2), (2)*(q[2]*q[3] + q[1]*q[0]) },
                { (2)*(q[1]*q[3] + q[2]*q[0]), (2)*(q[2]*q[3] - q[1]*q[0]), Math.Pow(q[0],2) - Math.Pow(q[1],2) - Math.Pow(q[2],2) + Math.Pow(q[3],2) }
            };
        }

        // ZYX Euler Angles (Yaw, Pitch, Roll) from Direction Cosine Matrix (from ahrs.cs)
        //	psi   -> yaw/heading (about z/zenith axis)
        //	theta -> pitch/attitude (about y/transverse axis)
        //	phi   -> roll/bank (about x/lengthwise axis)
        public static double[] MatrixToEuler(double[,] R)
        {
            // Reads the first row and the last column; on a matrix from QuaternionToMatrix it
            // gives the same angles as QuaternionToEuler for a unit q.
            return (new double[]
            {
                Math.Atan2(R[0,1],R[0,0]),
                 -Math.Asin(R[0,2]),
                 Math.Atan2(R[1,2],R[2,2])
            });
        }

        public static double[] QuaternionFromVectorAndYaw(double[] qMeasure, double stepSize)
        {
            // Builds an orientation from a measured 3-vector as a tilt about y times a twist about
            // x, then multiplies a turn of stepSize radians about z on the left. Normalizing first
            // makes the vector's length irrelevant; a zero vector turns into NaN and Math.Sign
            // then throws ArithmeticException.
            double[] qMeasureNorm = Normalize(qMeasure);

            double qMeasureXyMag = Math.Sqrt(1 - qMeasureNorm[0] * qMeasureNorm[0]);

            bool forceRotation = false;

            // Near the ±x axis the y-z magnitude is too small to divide by below, so the vector is
            // first turned 30° about y by this matrix, and a 30° turn about y, (cos 15°, 0, sin
            // 15°, 0), is multiplied onto the result on the right further down.
            if (qMeasureXyMag < TiltThreshold)
            {
                forceRotation = true;
                double[,] rot = new double[3, 3];
                rot[0, 0] = Math.Cos(Math.PI / 6);
                rot[0, 1] = 0;
                rot[0, 2] = Math.Sin(Math.PI / 6);
                rot[1, 0] = 0;
                rot[1, 1] = 1;
                rot[1, 2] = 0;
                rot[2, 0] = -rot[0, 2];
                rot[2, 1] = 0;
                rot[2, 2] = rot[0, 0];

                qMeasureNorm = Normalize(MultiplyMatrixVector(rot, qMeasureNorm));
                qMeasureXyMag = Math.Sqrt(1 - qMeasureNorm[0] * qMeasureNorm[0]);
            }

            // With m the y-z magnitude, the tilt's scalar part is sqrt((1 + m)/2) and its y part
            // ±sqrt((1 - m)/2), so its angle θ has cos θ = m and takes its direction from the sign
            // of x; when x is 0, m is 1 and the zero sign multiplies 0.
            double cosHalfMeasureTilt = Math.Sign(qMeasureNorm[0]) * Math.Sqrt((1 - qMeasureXyMag) / 2);
            double sinHalfMeasureTilt = Math.Sqrt((1 + qMeasureXyMag) / 2);
            double[] qMeasureTilt = { sinHalfMeasureTilt, 0, cosHalfMeasureTilt, 0 };

            // The twist about x gets scalar sqrt((1 + zCompNorm)/2) and x part ±sqrt((1 -
            // zCompNorm)/2), so its angle φ has cos φ = -z/m, with the side chosen by -y/m.
            double xCompNorm = -qMeasureNorm[1] / qMeasureXyMag;
            double zCompNorm = -qMeasureNorm[2] / qMeasureXyMag;

            double cosHalfTwist = 0;
            double sinHalfTwist = 0;

            // Leaves a half-angle term at 0 when rounding puts zCompNorm beyond ±1, where the
            // square root would otherwise see a negative number and return NaN.
            if (zCompNorm < 1)
            {
                // SignOrPositive keeps the half turn when y is 0: for (0,0,1), zCompNorm is -1 and
                // xCompNorm is -0.0, which Math.Sign would turn into 0, while here the twist
                // becomes (0,1,0,0), a half turn about x.
                cosHalfTwist = SignOrPositive(xCompNorm) * Math.Sqrt((1 - zCompNorm) / 2);
            }

            if (zCompNorm > -1)
            {
                sinHalfTwist = Math.Sqrt((1 + zCompNorm) / 2);
            }

            double[] qMeasureTwist = { sinHalfTwist, cosHalfTwist, 0, 0 };

            // Example: a measured (0,0,-1) gives m = 1, an identity tilt and, with zCompNorm = 1,
            // an identity twist, so with stepSize 0 the result is (1,0,0,0).
            double[] qPostHS = Normalize(Multiply(qMeasureTilt, qMeasureTwist));

            if (forceRotation)
            {
                double[] qMeasureRot = { Math.Cos(Math.PI / 12), 0, Math.Sin(Math.PI / 12), 0 };

                qPostHS = Normalize(Multiply(qPostHS, qMeasureRot));
            }

            double halfAngle = stepSize / 2;
            double cosHalfAngle = Math.Cos(halfAngle);
            double sinHalfAngle = Math.Sin(halfAngle);

            double[] qHSCorrectedQuat = { cosHalfAngle, 0, 0, sinHalfAngle }; // xy planar movement only, z-axis snap
            qPostHS = Normalize(Multiply(qHSCorrectedQuat, qPostHS));

            return qPostHS;
        }

        public static int SignOrPositive(double x)
        {
            // Unlike Math.Sign alone, a zero input (including -0.0) yields 1, so it still picks a
            // branch; NaN makes Math.Sign throw ArithmeticException.
            int output = Math.Sign(x);

            if (output == 0)
            {
                output = 1;
            }

            return output;
        }

        public static double[] CloneUnlessNaN(double[] input, bool forceNaN = true)
        {
            // Returns an independent copy of input. A null input gives null; an input holding any
            // NaN gives null when forceNaN is true and a zero array of the same length when it is
            // false.
            if (input != null)
            {
                bool containsNaNFlag = false;
                foreach (double d in input)
                {
                    if (double.IsNaN(d))
                    {
                        containsNaNFlag = true;
                        break;
                    }
                }

                if (containsNaNFlag == true)
                {
                    if (forceNaN == true)
                    {
                        return null;
                    }
                    else
                    {
                        int n = input.Length;
                        double[] result = new double[n];
                        for (int i = 0; i < n; i++)
                        {
                            result[i] = 0;
                        }
                        return result;
                    }
                }
                else
                {
                    return (double[])input.Clone();
                }
            }
            else
            {
                return null;
            }
        }

        public static double[] IntegrateRotation(double[] inputToMod, double transitionMagnitude, double[] quat, double[] transitionAxis = null)
        {
            // Treats inputToMod, optionally scaled entry by entry with transitionAxis, as a
            // rotation rate: its length times transitionMagnitude is the turn angle and its
            // direction the axis. The step is multiplied on the right of quat, so the axis is
            // taken in quat's own frame.
            double[] inputLocal = inputToMod;
            if (transitionAxis != null)
            {
                // pointwise
                inputLocal = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    inputLocal[i] = inputToMod[i] * transitionAxis[i];
                }
            }

            double halfAngleMagnitude;
            halfAngleMagnitude = Norm(inputLocal);

            double[] halfAngleNorm = new double[3];

            // Below 0.00001 the axis stays the zero vector from its allocation instead of dividing
            // by a near-zero norm, so the step is (cos(small), 0, 0, 0), which normalizes to
            // identity.
            if (Math.Abs(halfAngleMagnitude) > 0.00001)
            {
                halfAngleNorm = Normalize(inputLocal);
            }

            // Example: rate (0,0,1), transitionMagnitude 0.1 and identity quat give (cos 0.05, 0,
            // 0, sin 0.05), a 0.1 rad turn about z.
            double[] deltaQ = new double[4];
            deltaQ[0] = Math.Cos(0.5 * halfAngleMagnitude * transitionMagnitude);
            deltaQ[1] = halfAngleNorm[0] * Math.Sin(0.5 * halfAngleMagnitude * transitionMagnitude);
            deltaQ[2] = halfAngleNorm[1] * Math.Sin(0.5 * halfAngleMagnitude * transitionMagnitude);
            deltaQ[3] = halfAngleNorm[2] * Math.Sin(0.5 * halfAngleMagnitude * transitionMagnitude);

            deltaQ = Normalize(deltaQ);

            return Normalize(Multiply(quat, deltaQ));
        }

        public static double[] OffsetPosition(double[] measure, double[,] toLobe, double up)
        {
            // Subtracting -up times column 2 of toLobe adds up times that column to measure.
            // Example: with toLobe the identity and up = 0.5, (1,2,3) becomes (1,2,3.5).
            double[] result = new double[3];
            double[] subTerm = new double[3];
            for (int i = 0; i < 3; i++)
            {
                subTerm[i] = toLobe[i, 2] * (-up);
            }
            for (int i = 0; i < 3; i++)
            {
                result[i] = measure[i] - subTerm[i];
            }
            return result;
        }

        public static double[] TransformVector(double[] vec, double[,] matrix)
        {
            // Multiplies vec as a row vector by matrix, equal to Transpose(matrix) times vec, the
            // opposite of MultiplyMatrixVector; only the first three rows and columns are read.
            double[] result = new double[3];
            for (int i = 0; i < 3; i++)
            {
                result[i] = vec[0] * matrix[0, i] + vec[1] * matrix[1, i] + vec[2] * matrix[2, i];
            }
            return result;
        }

        public static double[] IntegrateTrapezium(double[] previous, double[] current, double dt, double[] start, BravodexEngineOptions.IntegrationMethodEnum method = BravodexEngineOptions.IntegrationMethodEnum.TrapeziumRule)
        {
            // Adds the trapezium-rule area (previous + current)·dt/2 to start on each of three
            // axes. Example: previous (0,0,1), current (0,0,3), dt 0.5 and start 0 give (0,0,1).
            double[] result = new double[3];
            for (int i = 0; i < 3; i++)
            {
                result[i] = start[i] + (previous[i] + current[i]) * dt / 2;
            }
            return result;
        }

        public static double[] IntegrateTrapezium4(double[] previous, double[] current, double dt, double[] start, BravodexEngineOptions.IntegrationMethodEnum method = BravodexEngineOptions.IntegrationMethodEnum.TrapeziumRule)
        {
            double[] result = new double[4];
            for (int i = 0; i < 3; i++)
            {
                result[i] = start[i] + (previous[i] + current[i]) * dt / 2;
            }
            // result[3] is still 0 when Norm runs, so the fourth slot holds the length of the
            // first three alone.
            result[3] = Norm(result);
            return result;
        }

        public static double WrappedAngleDifference(double[] A, double[] B)
        {
            // Each Atan2(first, second) measures an angle from the second axis toward the first,
            // in -π to π, so the difference lies in -2π to 2π and one wrap brings it back into -π
            // to π. Example: angles 3 and -3 give 6, wrapped to 6 - 2π ≈ -0.283.
            double diff = Math.Atan2(A[0], A[1]) - Math.Atan2(B[0], B[1]);
            if (diff > Math.PI)
            {
                diff -= 2 * Math.PI;
            }
            if (diff < -Math.PI)
            {
                diff += 2 * Math.PI;
            }
            return diff;
        }

        public static double VectorAngle(double[] vec1, double[] vec2, bool inDegrees = true)
        {
            double[] vec1Unit = Normalize(vec1);
            double[] vec2Unit = Normalize(vec2);
            // The dot of two unit vectors can land just outside ±1 through rounding, where Acos
            // would return NaN, hence the clamping below.
            double dot = Dot(vec1Unit, vec2Unit);
            if (dot > 1)
            {
                dot = 1;
            }
            if (dot < -1)
            {
                dot = -1;
            }
            double angle = Math.Acos(dot);
            if (inDegrees)
            {
                angle = angle * 180 / Math.PI;
            }
            return angle;
        }

        public static bool IsStationary(double[] q, double minScalar = 0.95, double maxVector = 0.2)
        {
            // Checks that q is near the identity or its negative, which Math.Abs treats alike. For
            // a unit q the defaults allow about 36.4° by the scalar test but only about 23.1° by
            // the vector test, since sin(θ/2) must stay at or below 0.2.
            if (Math.Abs(q[0]) < minScalar)
            {
                return false;
            }
            if (Math.Sqrt(q[1] * q[1] + q[2] * q[2] + q[3] * q[3]) > maxVector)
            {
                return false;
            }
            return true;
        }

        public static bool IsLevel(double[] q, double minXY = 0.95, double maxWZ = 0.15)
        {
            // Accepts q whose x and y parts dominate; for a unit q that is a rotation near a half
            // turn about an axis in the x-y plane, as UnitYQuaternion and HalfTurnXY both pass.
            double xyMag = Math.Sqrt(q[1] * q[1] + q[2] * q[2]);
            double wzMag = Math.Sqrt(q[0] * q[0] + q[3] * q[3]);
            if (xyMag < minXY || wzMag > maxWZ)
            {
                return false;
            }
            return true;
        }

        public static double[] QuaternionFromDownAndYaw(double[] vec, double yaw)
        {
            // Rotation taking vec onto (0,0,-1), followed by a yaw turn about z multiplied on the
            // left; passing true to RotationBetween means a zero vec gives a NaN quaternion, and
            // yaw = 0 skips the extra multiply.
            double[] down = { 0, 0, -1 };
            double[] result = RotationBetween(vec, down, true);
            if (yaw != 0)
            {
                double sinHalfYaw = Math.Sin(yaw / 2);
                double cosHalfYaw = Math.Cos(yaw / 2);
                result = Normalize(Multiply(new double[] { cosHalfYaw, 0, 0, sinHalfYaw }, result));
            }
            return result;
        }

        public static bool IsNearVertical(double[] vec)
        {
            // Uses the same TiltThreshold band around ±x as the builders; a zero vector normalizes
            // to NaN and the comparison is then false.
            double[] vecNorm = Normalize(vec);
            return Math.Sqrt(1 - vecNorm[0] * vecNorm[0]) < TiltThreshold;
        }

        public static double[] ApplyYawRotation(double[] vec, double yaw, int mode, bool swapped = false)
        {
            // Mode 0 builds the orientation from Euler angles: the given yaw, pitch asin(x̂) and
            // roll from ŷ over the y-z magnitude. Any other mode uses the tilt-and-twist
            // construction of QuaternionFromVectorAndYaw and then multiplies the yaw turn about z
            // on the left.
            if (mode == 0)
            {
                double[] euler = new double[3];
                double[] unit = Normalize(vec);
                euler[0] = yaw;
                euler[1] = Math.Asin(unit[0]);
                // A vector along ±x gives 0/0 here, since the y-z magnitude is 0.
                euler[2] = -Math.Asin(unit[1] / Math.Sqrt(1 - Math.Pow(unit[0], 2)));
                // Asin alone covers roll only in -π/2 to π/2, so when ẑ ≥ 0 the roll is reflected
                // into the other half, to π - roll or -π - roll. Example: ŷ = 0 and ẑ = 1 give
                // roll -0.0, which becomes -π.
                if (unit[2] >= 0)
                {
                    if (euler[2] > 0)
                    {
                        euler[2] = Math.PI - euler[2];
                    }
                    else
                    {
                        euler[2] = -Math.PI - euler[2];
                    }
                }
                return EulerToQuaternion(euler);
            }

            double[] vecNorm = Normalize(vec);
            double xyMag = Math.Sqrt(1 - vecNorm[0] * vecNorm[0]);
            // Near the ±x axis the vector is rebuilt as (y, x, -z) and handled once more with
            // swapped set; there ŷ² < 1 - x̂² < 0.0256, so the new y-z magnitude exceeds
            // sqrt(0.9744) ≈ 0.987 and the recursion goes only one level deep.
            if (xyMag < TiltThreshold)
            {
                return ApplyYawRotation(new double[] { vec[1], vec[0], -vec[2] }, yaw, mode, true);
            }

            double cosHalfTilt = Math.Sign(vecNorm[0]) * Math.Sqrt((1 - xyMag) / 2);
            double sinHalfTilt = Math.Sqrt((1 + xyMag) / 2);
            double[] qTilt = { sinHalfTilt, 0, cosHalfTilt, 0 };

            double xCompNorm = -vecNorm[1] / xyMag;
            double zCompNorm = -vecNorm[2] / xyMag;

            double cosHalfTwist = 0;
            double sinHalfTwist = 0;

            if (zCompNorm < 1)
            {
                cosHalfTwist = SignOrPositive(xCompNorm) * Math.Sqrt((1 - zCompNorm) / 2);
            }

            if (zCompNorm > -1)
            {
                sinHalfTwist = Math.Sqrt((1 + zCompNorm) / 2);
            }

            double[] qTwist = { sinHalfTwist, cosHalfTwist, 0, 0 };

            double[] result = Normalize(Multiply(qTilt, qTwist));

            if (swapped)
            {
                // Appends the half turn that swaps x and y and flips z, matching the component
                // swap made before the recursive call.
                result = Normalize(ConjugateSandwich(result));
            }

            double sinHalfYaw = Math.Sin(yaw / 2);
            double cosHalfYaw = Math.Cos(yaw / 2);
            result = Normalize(Multiply(new double[] { cosHalfYaw, 0, 0, sinHalfYaw }, result));

            return result;
        }

        public static double[] ConjugateSandwich(double[] q)
        {
            // conj(H·conj(q)) = q·conj(H) = -(q·H) with H = HalfTurnXY, the same rotation as q·H:
            // q with a half turn about (1,1,0)/√2 multiplied on the right.
            return Conjugate(Multiply(HalfTurnXY, Conjugate(q)));
        }

        public static Tuple<double[], double[]> FindExtremePoints(double[] direction, List<double[]> quats)
        {
            // Measures each quaternion's offset from quats[0] along direction, using only the
            // first nonzero entry of direction, and returns the ones with the smallest and largest
            // offset; quats[0] takes part with offset 0, and strict comparisons keep the first of
            // equal values. An empty list leaves both indices at -1 and the final indexing throws.
            double[] Evec = new double[quats.Count];
            for (int i = 1; i < Evec.Length; i++)
            {
                int axis = 0;
                while (direction[axis] == 0 && axis < direction.Length - 1)
                {
                    axis++;
                }
                // Example: direction (0,2) and quats (1,1), (1,5), (1,-3) give offsets 0, 2 and
                // -2, so the pair returned is ((1,-3), (1,5)).
                Evec[i] = (quats[i][axis] - quats[0][axis]) / direction[axis];
            }
            double Emin = double.MaxValue, Emax = double.MinValue;
            int Eq_main_1 = -1, Eq_main_2 = -1;
            for (int i = 0; i < Evec.Length; i++)
            {
                if (Emin > Evec[i])
                {
                    Emin = Evec[i];
                    Eq_main_1 = i;
                }
                if (Emax < Evec[i])
                {
                    Emax = Evec[i];
                    Eq_main_2 = i;
                }
            }
            return new Tuple<double[], double[]>(quats[Eq_main_1], quats[Eq_main_2]);
        }
    }

}
