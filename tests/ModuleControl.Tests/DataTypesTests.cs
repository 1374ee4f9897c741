/*
 * Checks the pose types in DataTypes. A Matrix44 built from a position and ABC angles gives those
 * angles back, and multiplied with its inverse it gives the identity. Rotation matrices apply
 * right to left when multiplied with a vector. GetAxisAngle returns the expected result at a half
 * turn and for a plain turn about y. CreateCoordSystem makes an orthonormal frame from an inclined
 * axis.
 */
using System;
using DataTypes;
using Xunit;

namespace ModuleControl.Tests
{
    public class DataTypesTests
    {
        [Fact]
        public void PoseMatrixComposesItsRotationsInOrderAndInverts()
        {
            var pose = new Matrix44(new Vector3(10, 20, 30), new Vector3(30, 20, 10));
            double a = 0, b = 0, c = 0;
            pose.MatrixToABC(ref a, ref b, ref c);
            // The recovered angles carry floating-point residue, so they are rounded to three
            // places before the exact tuple comparison.
            Assert.Equal((30.0, 20.0, 10.0), (Math.Round(a, 3), Math.Round(b, 3), Math.Round(c, 3)));
            Assert.Equal(1.0f, pose[3, 3]);

            Matrix44 product = Matrix44.inverse(pose) * pose;
            // The single index walks all 16 entries. i % 5 == 0 holds for 0, 5, 10 and 15, which
            // is the diagonal of a 4x4 matrix in row or column order, so the identity check holds
            // for either storage order.
            for (int i = 0; i < 16; i++)
                Assert.Equal(i % 5 == 0 ? 1.0 : 0.0, product[i], 4);

            var x = new Matrix44();
            x.SetRotationDeg("x", 90);
            var z = new Matrix44();
            z.SetRotationDeg("z", 90);
            Vector3 p = x * z * new Vector3(1, 0, 0);   // z first: (0,1,0), then x: (0,0,1)
            Assert.Equal((0.0, 0.0, 1.0), (Math.Round(p.x, 5), Math.Round(p.y, 5), Math.Round(p.z, 5)));
        }

        [Fact]
        public void AxisAngleHoldsAtAHalfTurn()
        {
            var m = new Matrix44();
            var x = new Matrix44();
            m.SetRotationDeg("z", 90);
            x.SetRotationDeg("x", 180);
            m = m * x;   // half a turn about (1, 1, 0)
            var axis = new Vector3();
            double angle = 0;
            m.GetAxisAngle(ref axis, ref angle);
            Assert.Equal(180.0, angle, 3);
            double r = Math.Round(Math.Sqrt(0.5), 4);
            // At 180 degrees an axis and its negation give the same rotation, so x and y are
            // compared by magnitude, sqrt(0.5) ≈ 0.7071 each for a unit (1, 1, 0). The next check
            // requires x and y to carry the same sign.
            Assert.Equal((r, r, 0.0), (Math.Round(Math.Abs(axis.x), 4), Math.Round(Math.Abs(axis.y), 4), Math.Round(axis.z, 4)));
            Assert.Equal(axis.x, axis.y, 4);

            // The check that follows expects a pure 60 degree turn about y, so SetRotationDeg must
            // replace the earlier half-turn product rather than combine with it.
            m.SetRotationDeg("y", 60);
            m.GetAxisAngle(ref axis, ref angle);
            Assert.Equal(60.0, angle, 3);
            Assert.Equal((0.0, 1.0, 0.0), (Math.Round(axis.x, 4), Math.Round(axis.y, 4), Math.Round(axis.z, 4)));
        }

        [Fact]
        public void CoordSystemIsOrthonormalForAnInclinedAxis()
        {
            // x starts at (1, 0, 1), which is not of unit length. up and y start at zero. All
            // three are passed by ref and filled by CreateCoordSystem, and x is also scaled to
            // length 1, as the magnitude loop requires.
            Vector3 x = new Vector3(1, 0, 1), up = new Vector3(), y = new Vector3();
            Vector3.CreateCoordSystem(ref x, ref up, ref y);
            foreach (Vector3 v in new[] { x, y, up })
                Assert.Equal(1.0, Vector3.Magnitude(v), 5);
            Assert.Equal(0.0, Vector3.Dot(x, y), 5);
            Assert.Equal(0.0, Vector3.Dot(x, up), 5);
            Assert.Equal(0.0, Vector3.Dot(y, up), 5);
        }
    }
}
