/*
 * Provides the 3D math for robot poses: a 4x4 homogeneous matrix stored row-major in a flat float
 * array, a float 3-vector, a robot flange state and a moving-average filter. Rotations are built
 * either by the closed form in ABCToMatrix or by multiplying single-axis matrices in
 * SetRotationABCDeg. Both give Rz(A)·Ry(B)·Rx(C) and write only the upper-left 3x3 block, so a
 * translation set before or after is kept. MatrixToABC and GetAxisAngle read a rotation back into
 * angles. RobotState keeps a matrix beside separate A, B, C angle fields, which its constructors
 * fill from the same values. Angles are in degrees unless a method name ends in Rad.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;

//namespace for vector,mat,pos and state
namespace DataTypes
{
    //----------------------------------------------------
    //general 4x4 matrix datatype with some specific functionality for homogeneous 3D transformations
    //----------------------------------------------------
    public class Matrix44
    {
       /// <summary>
       /// Row-major layout: entry (row i, column j) is mat[4*i + j], so the translation column sits
       /// at indices 3, 7 and 11 and the bottom row at 12 to 15.
       /// </summary>
       public float[] mat = new float[16];
       /// <summary>
       /// Degree/radian factors used by MatrixToABC, GetAxisAngle and RotateAxisAngle.
       /// </summary>
       private double deg2rad = Math.PI / 180.0;
       private double rad2deg = 180.0 / Math.PI;

       //constructor and destructor ---------
       //------------------------------------
       //creates an identity matrix
        #region "Folding MatrixConstructors"
        public Matrix44()
        {
            for (int i = 0; i < 16; i++) { mat[i] = 0.0f; }
            // Indices 0, 5, 10 and 15 are the diagonal in the row-major layout.
            mat[0] = mat[5] = mat[10] = mat[15] = 1.0f;
        }
      
        //copy constructor
        public Matrix44(Matrix44 orig)
        {
            // The values go into this instance's own array, so later changes to either matrix do
            // not affect the other.
            for (int i = 0; i < 16; i++) { mat[i] = orig.mat[i]; }
        }

        //constructor from column vectors
        public Matrix44(Vector3 x, Vector3 y, Vector3 z, Vector3 p)
        {
            // Each argument fills one column: x, y and z become columns 0 to 2, the axes of the
            // frame, and p becomes column 3, the translation; the bottom row is set to 0 0 0 1.
            mat[0] = x.x; mat[4] = x.y; mat[8] = x.z; mat[12] = 0;
            mat[1] = y.x; mat[5] = y.y; mat[9] = y.z; mat[13] = 0;
            mat[2] = z.x; mat[6] = z.y; mat[10] = z.z; mat[14] = 0;
            mat[3] = p.x; mat[7] = p.y; mat[11] = p.z; mat[15] = 1.0f;
        }

        //constructor from position and orientation vector
        public Matrix44(Vector3 xyz, Vector3 abc) : this()
        {
            // The rotation overwrites only the 3x3 block of the identity built by this(), then the
            // translation goes into column 3; abc.x is the z-axis angle, abc.y the y-axis angle
            // and abc.z the x-axis angle, all in degrees.
            this.SetRotationABCDeg(abc);
            this.SetColumnVector(3, xyz);
        }
        #endregion
        //---------------------------------
        //indexed access

        #region "Folding Indexing"
        public float this[int i]
        {
            get
            {
                return mat[i];
            }
            set
            {
                mat[i] = value;
            }
        }

        /// <summary>
        /// Two-index access by (row, column); only the flat index 4*i+j is bounds-checked, so for
        /// example [0, 5] reaches the same cell as [1, 1].
        /// </summary>
        public float this[int i, int j]
        {
            get
            {
                return mat[4 * i + j];
            }
            set
            {
                mat[4 * i + j] = value;
            }
        }
        #endregion
        //------------------------------
        //utility methodes
        #region "Folding Utilities"
        //directly grab its values from robot real position matrix
        public void PositionToMatrix(RobotState rs)
        {
            // The rotation is rebuilt from the stored A, B, C angles rather than copied from
            // rs.mat, while the translation comes from column 3 of rs.mat; row 3 of this matrix
            // keeps its values.
            this.ABCToMatrix((float)rs.A, (float)rs.B, (float)rs.C);
            this[0, 3] = rs.mat[0, 3];
            this[1, 3] = rs.mat[1, 3];
            this[2, 3] = rs.mat[2, 3];
        }

        public Vector3 GetColumnVector(int col)
        {
            // Returns rows 0 to 2 of the column; for col 3 this is the translation.
            return new Vector3(this[0, col], this[1, col], this[2, col]);
        }

        //set the column to the xyz portion of the vector
        public void SetColumnVector(int col, Vector3 v)
        {
            // Only rows 0 to 2 change; the bottom-row entry of that column keeps its value.
            this[0, col] = v[0];
            this[1, col] = v[1];
            this[2, col] = v[2];
        }

        //get the row as vector (easy since we have consecutive memory for each row)
        public Vector3 GetRowVector(int row)
        {
            return new Vector3(this[row, 0], this[row, 1], this[row, 2]);
        }

        //check whether the matrix is identity matrix
        public bool IsIdentity()
        {
            // Uses exact float comparison with no tolerance, so a matrix that is identity only up
            // to rounding returns false.
            bool identity = true;
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i == j)
                    {
                        if (this[j, i] != 1.0) { identity = false; }
                    }
                    else {
                        if (this[j, i] != 0.0) { identity = false; }
                    }
                }
            }
            return identity;
        }
        #endregion

        //-------------------------------
        //operators
        #region "Folding Operators"
        //matrix multiplication
        public static Matrix44 operator *(Matrix44 a, Matrix44 b)
        {
            // The result goes into a fresh matrix, so neither operand changes, even when the
            // product is assigned back to one of them as in Rz = Rz*Ry.
            Matrix44 temp = new Matrix44();
            int i, j;
            float sum;
            for (j = 0; j < 4; j++)
            {
                for (i = 0; i < 4; i++)
                {
                    sum = 0.0f;
                    for (int l = 0; l < 4; l++)
                    {
                        // Entry (j, i) is row j of a dotted with column i of b over all four rows,
                        // so a*b applies b first when acting on a point.
                        sum = sum + a[j, l] * b[l, i];
                    }
                    temp[j, i] = sum;
                }
            }
            return temp;
        }
    
        //vector multiplication: assuner homogenous point with w=1
        public static Vector3 operator *(Matrix44 m, Vector3 v)
        {
            Vector3 temp = new Vector3();
            // The point is taken with w = 1, so column 3 adds the translation; row 3 is ignored
            // and there is no division by w.
            temp.x = m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z + m[0, 3] * 1.0f;
            temp.y = m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z + m[1, 3] * 1.0f;
            temp.z = m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z + m[2, 3] * 1.0f;
            return temp;
        }
        #endregion
        //---------------------------------
        //euler conversions for robot angles
        #region "Folding EulerRobotAngles"
        //for robot euler angles ABC with
        //C around z,  then B is around y, then A is around x
        public void ABCToMatrix(float A, float B, float C)
        {
            //convert from degree to radians
            float fact = (float)Math.PI / 180.0f;
            float a = A * fact;
            float b = B * fact;
            float c = C * fact;

            //----------------------
            //now make a homogenous matrix with zero translation
            float sa = (float)Math.Sin(a);
            float ca = (float)Math.Cos(a);
            float sb = (float)Math.Sin(b);
            float cb = (float)Math.Cos(b);
            float sc = (float)Math.Sin(c);
            float cc = (float)Math.Cos(c);
            // Closed form of Rz(A)·Ry(B)·Rx(C): A turns about z, B about y and C about x, and the
            // x rotation acts on a point first. Only the 3x3 block is written; translation and
            // bottom row are kept. Example: A = 90, B = C = 0 gives row 0 = (0, -1, 0) and row 1 =
            // (1, 0, 0).
            this[0, 0] = ca * cb;
            this[0, 1] = ca * sb * sc - sa * cc;
            this[0, 2] = ca * sb * cc + sa * sc;
            this[1, 0] = sa * cb;
            this[1, 1] = sa * sb * sc + ca * cc;
            this[1, 2] = sa * sb * cc - ca * sc;
            this[2, 0] = -sb;
            this[2, 1] = cb * sc;
            this[2, 2] = cb * cc;
        }

        /// <summary>
        /// Reads the ABCToMatrix angles back; the incoming values of A, B and C are ignored and
        /// overwritten with degrees. B comes out in [-90, 90] because the second atan2 argument is
        /// never negative.
        /// </summary>
        public void MatrixToABC(ref float A, ref float B, ref float C)
        {
            //conversion factors
            double temp;
            // eps is in radians here, about 0.06 degrees of B on either side of ±90.
            double eps = 0.001; //Eleminate numerical issues

            // -r20 equals sin B and sqrt(r00² + r10²) equals |cos B|, so atan2 yields B directly.
            double Bb = Math.Atan2(-this[2, 0], Math.Sqrt(this[0, 0] * this[0, 0] + this[1, 0] * this[1, 0]));

            //singular configuration !!
            //establish any rotation around z dimension
            double Aa;
            double Cc;
            // At B = ±90 the A and C turns act about the same axis and only their combination is
            // defined, so A is fixed at 0. For B = +90, r01 = sin(C−A) and r11 = cos(C−A), so C
            // receives C−A; for B = −90 the negated atan2 yields A+C.
            if (Math.Abs(Bb - Math.PI / 2.0) < eps)
            {
                Aa = 0.0;
                Cc = Math.Atan2(this[0, 1], this[1, 1]);
            }
            else if (Math.Abs(Bb + Math.PI / 2.0) < eps)
            {
                Aa = 0.0;
                Cc = -Math.Atan2(this[0, 1], this[1, 1]);
            }
            //normal cases !! 
            else
            {
                // cos B is positive outside the singular band, so dividing by it keeps the signs
                // atan2 needs. Example: the identity gives B = 0, A = atan2(0, 1) = 0 and C =
                // atan2(0, 1) = 0.
                temp = Math.Cos(Bb);
                Aa = Math.Atan2(this[1, 0] / temp, this[0, 0] / temp);
                Cc = Math.Atan2(this[2, 1] / temp, this[2, 2] / temp);
            }
            //again rad to deg conversion
            Aa = Aa * rad2deg;
            Bb = Bb * rad2deg;
            Cc = Cc * rad2deg;

            A = ((float)Aa); B = ((float)Bb); C = ((float)Cc);
        }
    
        //with double precision input
        public void MatrixToABC(ref double A, ref double B, ref double C)
        {
            // Results pass through float, so the double outputs carry only float precision;
            // incoming values are ignored as in the float overload.
            float a = (float)A, b = (float)B, c = (float)C;
            this.MatrixToABC(ref a, ref b, ref c);
            A = a; B = b; C = c;
        }
        #endregion
        //------------------------------
        //matrix entries stuff
        #region "Folding MatrixEntries"
        //set entries to axis angle rotation
        public void SetRotationDeg(string axis, double ang)
        {
            // Converts degrees to radians and delegates; only the 3x3 block changes.
            this.SetRotationRad(axis, ang * Math.PI / 180.0);
        }

        public void SetRotationRad(string axis, double ang)
        {
            float ca = (float)Math.Cos(ang);
            float sa = (float)Math.Sin(ang);
            // The axis must be exactly lowercase "x", "y" or "z"; anything else throws. Each
            // branch writes the whole 3x3 block of a right-handed rotation, replacing any earlier
            // rotation while keeping translation and bottom row.
            if (axis == "x")
            {
                this[0, 0] = 1.0f; this[0, 1] = 0.0f; this[0, 2] = 0.0f;
                this[1, 0] = 0.0f; this[1, 1] = ca; this[1, 2] = -sa;
                this[2, 0] = 0.0f; this[2, 1] = sa; this[2, 2] = ca;
            }
            else if (axis == "y")
            {
                this[0, 0] = ca; this[0, 1] = 0.0f; this[0, 2] = sa;
                this[1, 0] = 0.0f; this[1, 1] = 1.0f; this[1, 2] = 0.0f;
                this[2, 0] = -sa; this[2, 1] = 0.0f; this[2, 2] = ca;
            }
            else if (axis == "z")
            {
                this[0, 0] = ca; this[0, 1] = -sa; this[0, 2] = 0.0f;
                this[1, 0] = sa; this[1, 1] = ca; this[1, 2] = 0.0f;
                this[2, 0] = 0.0f; this[2, 1] = 0.0f; this[2, 2] = 1.0f;
            }
            else
            {
                throw new Exception("in Matrix44: Axis descriptor not known");
            }
        }

        //rpy to matrix conversion
        public void SetRotationABCDeg(Vector3 ori)
        {
            // Components map in order: x is the z-axis angle a, y the y-axis angle b and z the
            // x-axis angle c, in degrees.
            this.SetRotationABCDeg(ori.x, ori.y, ori.z);
        }

        //for robot euler angles ABC with
        //C around z,  then B is around y, then A is around x
        public void SetRotationABCDeg(double a, double b, double c)
        {
            // Builds Rz(a)·Ry(b)·Rx(c), the same product ABCToMatrix gives for A = a, B = b, C =
            // c. Ry can be reused for the x rotation because SetRotationRad overwrites its whole
            // 3x3 block.
            Matrix44 Rz = new Matrix44();
            Matrix44 Ry = new Matrix44();
            Rz.SetRotationDeg("z", a);
            Ry.SetRotationDeg("y", b);
            Rz = Rz*Ry;

            Ry.SetRotationDeg("x", c);
            Rz = Rz * Ry;

            //just take the elements
            for (int j = 0; j < 3; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    this[j, i] = Rz[j, i];
                }
            }
        }

        /// <summary>
        /// Writes rows 0 to 2 of column 3; the rotation block and bottom row stay as they were.
        /// </summary>
        public void SetTranslation(float x, float y, float z)
        {
            this[0, 3] = x;
            this[1, 3] = y;
            this[2, 3] = z;
        }

        public void SetTranslation(double x, double y, double z)
        {
            this[0, 3] = (float)x;
            this[1, 3] = (float)y;
            this[2, 3] = (float)z;
        }
    
        /// <summary>
        /// Returns the angle in degrees, in [0, 180], and a unit axis; only the 3x3 block is read,
        /// and it is treated as a pure rotation.
        /// </summary>
        public void GetAxisAngle(ref Vector3 axis, ref double angle)
        {
            //derived from Quaternion (ux sin(a/2), u inner, u cross around ) vs R general in CG Lecture
            //compute angle from trace
            double dangle = 0.0;
            // For a rotation, trace = 1 + 2 cos θ. Clamping keeps rounding, such as a trace
            // slightly above 3, from making Acos return NaN. Example: 90 degrees about z gives
            // trace 1, so cos θ = 0 and θ = 90.
            double tr_tmp = (this.Trace() - 1.0) / 2.0;
            if (tr_tmp > 1.0) { tr_tmp = 1.0; }
            if (tr_tmp < -1.0) { tr_tmp = -1.0; }
            dangle = Math.Acos(tr_tmp);
            angle = dangle * rad2deg;
            // Within about 0.6 degrees of 180, where sin θ < 0.01, the skew part used below nearly
            // vanishes and dividing by sin θ would blow up, so the axis is taken from the
            // symmetric part instead.
            if (angle > 90.0 && Math.Sin(dangle) < 0.01)
            {
                //about 180 degrees: R + I is about 2 u u^T, take its largest column, the sign from the skew part
                int k = (this[0, 0] >= this[1, 1] && this[0, 0] >= this[2, 2]) ? 0 : (this[1, 1] >= this[2, 2] ? 1 : 2);
                axis = this.GetColumnVector(k);
                // Adding 1 at index k turns column k of R into column k of R + I, which is
                // 2·u_k·u.
                axis[k] += 1.0f;
                Vector3.Normalize(ref axis);
                // The skew vector equals 2 sin θ · u, so a negative dot product means the axis
                // points the wrong way for the positive angle.
                if (axis.x * (this[2, 1] - this[1, 2]) + axis.y * (this[0, 2] - this[2, 0]) + axis.z * (this[1, 0] - this[0, 1]) < 0) { axis = -axis; }
            }
            else if (Math.Abs(angle) > 0.00001)
            {
                axis = new Vector3();
                // R − Rᵀ holds 2 sin θ · u; continuing the 90-degree z example, this gives (0, 0,
                // 2) / 2 = (0, 0, 1).
                axis.x = (float)(this[2, 1] - this[1, 2]);
                axis.y = (float)(this[0, 2] - this[2, 0]);
                axis.z = (float)(this[1, 0] - this[0, 1]);
                axis = axis / (2.0 * Math.Sin(dangle));
            }
            else
            {
                // For a zero angle any axis is valid; z is returned so callers still get a unit
                // vector.
                axis = new Vector3(0.0, 0.0, 1.0);
            }
        }

        //incremental rotations in x-y-z directions
        public void RotateAxisAngle(Vector3 axis, double angle)
        {
            //threshold
            if (Math.Abs(angle) < 0.0001) { return; }

            // The angle is in degrees; turns below 1e-4 degrees return early and leave the matrix
            // untouched.
            double cosang = Math.Cos(angle * deg2rad);
            double sinang = Math.Sin(angle * deg2rad);

            //rotate the two vectors
            Vector3 v1 = new Vector3(this[0, 0], this[1, 0], this[2, 0]);
            Vector3 v2 = new Vector3(this[0, 1], this[1, 1], this[2, 1]);
            Vector3 v3 = new Vector3(this[0, 2], this[1, 2], this[2, 2]);
            // Rodrigues' formula is applied to each column of the 3x3 block, which left-multiplies
            // it by R(axis, angle), so the turn is about axis in the outer frame. It is a pure
            // rotation only for a unit axis, which is not normalized here. The translation does
            // not move.
            v1 = cosang * v1 + sinang * Vector3.Cross(axis, v1) + Vector3.Dot(axis, v1) * (1 - cosang) * (axis);
            v2 = cosang * v2 + sinang * Vector3.Cross(axis, v2) + Vector3.Dot(axis, v2) * (1 - cosang) * (axis);
            v3 = cosang * v3 + sinang * Vector3.Cross(axis, v3) + Vector3.Dot(axis, v3) * (1 - cosang) * (axis);

            //put it back
            this[0, 0] = v1.x;
            this[1, 0] = v1.y;
            this[2, 0] = v1.z;
            this[0, 1] = v2.x;
            this[1, 1] = v2.y;
            this[2, 1] = v2.z;
            this[0, 2] = v3.x;
            this[1, 2] = v3.y;
            this[2, 2] = v3.z;
        }
        #endregion
        //-------------------------------
        //vraious matrix operations
        #region "Folding MatrixOp"
        public double Trace()
        {
            // Sums only the 3x3 diagonal, which for a rotation equals 1 + 2 cos θ as GetAxisAngle
            // expects; the [3, 3] entry is left out.
            return (this[0, 0] + this[1, 1] + this[2, 2]);
        }

        /// <summary>
        /// Transposes all 4x4 entries in place, so the translation column moves into the bottom
        /// row; for a rotation-only matrix this yields its inverse.
        /// </summary>
        public void transpose()
        {
            float tmp;
            for (int j = 0; j < 4; j++)
            {
                for (int i = j + 1; i < 4; i++)
                {
                    tmp = this[j, i];
                    this[j, i] = this[i, j];
                    this[i, j] = tmp;
                }
            }
        }

        /// <summary>
        /// Gauss–Jordan inversion in place on a copy, with full pivoting; orig is not changed.
        /// Throws once the running product of pivots, which is the determinant, falls below 1e-10
        /// in magnitude.
        /// </summary>
        public static Matrix44 inverse(Matrix44 orig)
        {
            Matrix44 n = new Matrix44(orig);
            int i, j, k;
            int[] row = new int[4];
            int[] col = new int[4];
            float pivot, save;

            float det = 1.0f;

            for (k = 0; k < 4; k++)
            {
                //find pivot
                pivot = n[k, k];
                // row[k] and col[k] record where the largest remaining entry of the lower-right
                // block was found, so the swaps can be undone at the end.
                row[k] = k;
                col[k] = k;
                for (i = k; i < 4; i++)
                {
                    for (j = k; j < 4; j++)
                    {
                        if (Math.Abs(n[i, j]) > Math.Abs(pivot))
                        {
                            row[k] = i;
                            col[k] = j;
                            pivot = n[i, j];
                        }
                    }
                }

                //compute determinant
                det *= pivot;
                // Example: diag(2, 2, 2, 1) gives pivots 2, 2, 2, 1 and det 8. The check runs
                // after each pivot, so a near-zero product stops the loop early.
                if (Math.Abs(det) < 0.0000000001) { throw new Exception("Inverse: Determinant is zero"); }
            
                i = row[k];
                if (i != k)
                {
                    for (j = 0; j < 4; j++)
                    {
                        // Each swap negates one side. A swap flips the determinant's sign and the
                        // negation flips it back, so det stays equal to the product of pivots.
                        save = -n[k, j];
                        n[k, j] = n[i, j];
                        n[i, j] = save;
                    }
                }
                j = col[k];
                if (j != k)
                {
                    for (i = 0; i < 4; i++)
                    {
                        save = -n[i, k];
                        n[i, k] = n[i, j];
                        n[i, j] = save;
                    }
                }

                // These three loops form the in-place Gauss–Jordan step: scale the pivot column by
                // −1/pivot, update every other entry, scale the pivot row by 1/pivot, then store
                // 1/pivot on the diagonal.
                for (i = 0; i < 4; i++)
                {
                    if (i != k) { n[i, k] = n[i, k] / (-pivot); }
                }

                for (i = 0; i < 4; i++)
                {
                    save = n[i, k];
                    for (j = 0; j < 4; j++)
                    {
                        if ((i != k) && (j != k))
                        {
                            n[i, j] = n[i, j] + save * n[k, j];
                        }
                    }
                }

                for (j = 0; j < 4; j++)
                {
                    if (j != k)
                    {
                        n[k, j] = n[k, j] / pivot;
                    }
                }
                n[k, k] = 1.0f / pivot;
            }//end backwards substitution!!

            // Starts at 2 because at k = 3 the pivot search covers only [3, 3], so row[3] and
            // col[3] are always 3. Swaps are undone in reverse order, with recorded column swaps
            // applied to rows and row swaps to columns.
            for (k = 2; k >= 0; k--)
            {
                i = col[k];
                if (i != k)
                {
                    for (j = 0; j < 4; j++)
                    {
                        save = n[k, j];
                        n[k, j] = -n[i, j];
                        n[i, j] = save;
                    }
                }
                j = row[k];
                if (j != k)
                {
                    for (i = 0; i < 4; i++)
                    {
                        save = n[i, k];
                        n[i, k] = -n[i, j];
                        n[i, j] = save;
                    }
                }
            }
            return n;
        }

        public float[] GetOpenGLMatrix()
        {
            float[] temp = new float[16];
            for (int i = 0; i < 16; i++) { temp[i] = 0.0f; }
            for (int j = 0; j < 4; j++)
                for (int i = 0; i < 4; i++)
                {
                    // Writes the transpose into a flat array, which is the column-major order
                    // OpenGL expects; entry 15 is then forced to 1 whatever this[3, 3] holds.
                    temp[4 * j + i] = this[i, j];
                }
            temp[15] = 1.0f;
            return temp;
        }
        #endregion
        //serialize function
        public override string ToString()
        {
            return "( " + this[0, 0] + " " + this[0, 1] + " " + this[0, 2] + " " + this[0, 3] + " )\n\n"
                + "l( " + this[1, 0] + " " + this[1, 1] + " " + this[1, 2] + " " + this[1, 3] + " )\n\n"
                + "l( " + this[2, 0] + " " + this[2, 1] + " " + this[2, 2] + " " + this[2, 3] + " )\n\n"
                + "l( " + this[3, 0] + " " + this[3, 1] + " " + this[3, 2] + " " + this[3, 3] + " )";
        }
    }//end class Matrix44

    //----------------------------------------------
    //description of a flange position of the robot with everything you need
    //----------------------------------------------
    public class RobotState
    {
        #region "Folding RobotState"
        /// <summary>
        /// Holds rotation and translation; its column 3 is what ToString and operator + use as the
        /// position.
        /// </summary>
        public Matrix44 mat;    //Flange World Matrix
        /// <summary>
        /// Degrees in the ABCToMatrix order (A about z, B about y, C about x); kept beside mat and
        /// never recomputed from it.
        /// </summary>
        public double A, B, C;  //Euler Angles for Rotation
        public Vector3 handAxis; //hand position x,y and z
        /// <summary>
        /// Sized by maxAxes; digitalIn and digitalOut are sized by maxIOs.
        /// </summary>
        public double[] axis;
        public bool[] digitalIn;
        public bool[] digitalOut;
        public bool flagSensorOn = false;

        /// <summary>
        /// Field initializers run before constructor bodies, so these counts are set when the
        /// arrays are allocated; changing them on an instance later does not resize its arrays.
        /// </summary>
        public int maxAxes=8, maxIOs=32;
    //----------------------
    //constructor and destructor
    //---------------------
    public RobotState()
    {
        mat = new Matrix44();
        axis = new double[maxAxes];
        digitalIn = new bool[maxIOs];
        digitalOut = new bool[maxIOs];
        handAxis = new Vector3();
        handAxis.x = 0; handAxis.y = 0; handAxis.z = 0;
        flagSensorOn = false;
    }
    /// <summary>
    /// Deep copy: a new matrix, arrays and vector, so changes to the copy never reach orig. orig's
    /// arrays must be at least maxAxes and maxIOs long.
    /// </summary>
    public RobotState(RobotState orig)
    {
        mat = new Matrix44();
        axis = new double[maxAxes];
        digitalIn = new bool[maxIOs];
        digitalOut = new bool[maxIOs];
        A = orig.A; B = orig.B; C = orig.C;
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
            {
                mat[i, j] = orig.mat[i, j];
            }
        for (int i = 0; i < maxAxes; i++) { axis[i] = orig.axis[i]; }
        for (int i = 0; i < maxIOs; i++) { 
            digitalIn[i] = orig.digitalIn[i];
            digitalOut[i] = orig.digitalOut[i];
        }
        handAxis = new Vector3(); handAxis.x = orig.handAxis.x; handAxis.y = orig.handAxis.y; handAxis.z = orig.handAxis.z;
        flagSensorOn = orig.flagSensorOn;
    }
    
    public RobotState(double x, double y, double z)
    {
        // Position only: identity rotation with A, B, C left at 0, which agree with it.
        mat = new Matrix44(); mat[0, 3] = (float)x; mat[1, 3] = (float)y; mat[2, 3] = (float)z;
        axis = new double[maxAxes];
        digitalIn = new bool[maxIOs];
        digitalOut = new bool[maxIOs];
        handAxis = new Vector3(); handAxis.x = 0; handAxis.y = 0; handAxis.z = 0;
        flagSensorOn = false;
    }
    public RobotState(Vector3 p)
    {
        mat = new Matrix44(); mat[0, 3] = p.x; mat[1, 3] = p.y; mat[2, 3] = p.z;
        axis = new double[maxAxes];
        digitalIn = new bool[maxIOs];
        digitalOut = new bool[maxIOs];
        handAxis = new Vector3(); handAxis.x = 0; handAxis.y = 0; handAxis.z = 0;
        flagSensorOn = false;
    }

    //we use world frames as default
    public RobotState(Vector3 t, Vector3 o)
    {
        mat = new Matrix44();
        mat[0, 3] = t.x; mat[1, 3] = t.y; mat[2, 3] = t.z;
        A = o.x; B = o.y; C = o.z;
        // ABCToMatrix writes only the 3x3 block, so the translation set above survives; o.x is A,
        // o.y is B, o.z is C, in degrees.
        mat.ABCToMatrix(o.x, o.y, o.z);
        axis = new double[maxAxes];
        digitalIn = new bool[maxIOs];
        digitalOut = new bool[maxIOs];
        handAxis = new Vector3(); handAxis.x = 0; handAxis.y = 0; handAxis.z = 0;
        flagSensorOn = false;
    }

    public RobotState(double x,double y, double z, double a,double b, double c)
    {
        mat = new Matrix44();
        mat[0, 3] = (float)x; mat[1, 3] = (float)y; mat[2, 3] = (float)z;
        A = a; B = b; C = c;
        // The angles are narrowed to float for the matrix, while A, B, C keep double precision.
        mat.ABCToMatrix((float)a, (float)b, (float)c);
        axis = new double[maxAxes];
        digitalIn = new bool[maxIOs];
        digitalOut = new bool[maxIOs];
        handAxis = new Vector3(); handAxis.x = 0; handAxis.y = 0; handAxis.z = 0;
        flagSensorOn = false;
    }

    ~RobotState()
    {
    }
    #endregion
    //-------------------
    //operators
    //-------------------
    #region "FioldingOperator"
    //addition in all coordinates to the orginal flange, with extra care for the orientation
    //euler angle wise calculation
    public static RobotState operator +(RobotState posA, RobotState posB)
    {
        // Starts from a deep copy of posA and adds posB's angles and translation component by
        // component; no matrix product is formed, and the rotation block of mat stays that of
        // posA. Example: (10, 0, 0 --- 0, 0, 90) + (5, 0, 0 --- 0, 0, 10) gives (15, 0, 0 --- 0,
        // 0, 100).
        RobotState p = new RobotState(posA);
        p.A += posB.A;
        p.B += posB.B;
        p.C += posB.C;
        p.mat[0, 3] += posB.mat[0, 3];
        p.mat[1, 3] += posB.mat[1, 3];
        p.mat[2, 3] += posB.mat[2, 3];
        return p;
    }
    #endregion
    //serialize
    public override string ToString()
    {
        // Position from column 3 of mat, then the stored angles, each with at most one decimal;
        // the decimal separator follows the current culture.
        return String.Format("({0:0.#}, {1:0.#} ,{2:0.#} --- {3:0.#}, {4:0.#}, {5:0.#})", mat[0,3], mat[1,3], mat[2,3], A, B, C);
    }


}//end class RobotState

    //-----------------------------------------
    //all 3D vector computations in here
    //--------------------------------
    public class Vector3
    {
        public float x, y, z;

        #region "FoldingVector3"
        public Vector3()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
        }
        public Vector3(float px, float py, float pz)
        {
            x = px;
            y = py;
            z = pz;
        }
        public Vector3(double px, double py, double pz)
        {
            x = (float)px;
            y = (float)py;
            z = (float)pz;
        }
        public Vector3(Vector3 orig)
        {
            x = orig.x;
            y = orig.y;
            z = orig.z;
        }
        //index operators
        public float this[int key]
        {
            get
            {
                // Indices 0, 1, 2 map to x, y, z; any other index reads 0, and a write to it is
                // silently ignored.
                if (key == 0) return x;
                if (key == 1) return y;
                if (key == 2) return z;
                return 0.0f;
            }
            set
            {
                if (key == 0) x = value;
                if (key == 1) y = value;
                if (key == 2) z = value;
            }
        }

        //add,subtract,multiply,...
        public static Vector3 operator +(Vector3 l, Vector3 r)
        {
            // The operators return new vectors and leave their operands unchanged.
            return new Vector3(l.x + r.x, l.y + r.y, l.z + r.z);
        }

        public static Vector3 operator -(Vector3 l, Vector3 r)
        {
            return new Vector3(l.x - r.x, l.y - r.y, l.z - r.z);
        }

        public static Vector3 operator -(Vector3 r)
        {
            return new Vector3(-r.x, -r.y, -r.z);
        }

        public static Vector3 operator *(float f, Vector3 p)
        {
            return new Vector3(f * p.x, f * p.y, f * p.z);
        }

        public static Vector3 operator *(double f, Vector3 p)
        {
            // The double factor is narrowed to float before multiplying.
            return new Vector3((float)f * p.x, (float)f * p.y, (float)f * p.z);
        }

        public static Vector3 operator *(Vector3 p, float f)
        {
            return new Vector3(f * p.x, f * p.y, f * p.z);
        }

        public static Vector3 operator /(Vector3 p, float f)
        {
            return new Vector3(p.x / f, p.y / f, p.z / f);
        }

        public static Vector3 operator /(Vector3 p, double f)
        {
            return new Vector3(p.x / (float)f, p.y / (float)f, p.z / (float)f);
        }

        //generic dot product
        public static float Dot(Vector3 V1, Vector3 V2)
        {
            return (V1.x * V2.x + V1.y * V2.y + V1.z * V2.z);
        }

        //generic cross product
        public static Vector3 Cross(Vector3 V1, Vector3 V2)
        {
            return new Vector3(
                V1.y * V2.z - V1.z * V2.y,
                V1.z * V2.x - V1.x * V2.z,
                V1.x * V2.y - V1.y * V2.x);
        }

        public static float Magnitude(Vector3 V)
        {
            return (float)(Math.Sqrt(V.x * V.x + V.y * V.y + V.z * V.z));
        }

        /// <summary>
        /// Changes the object V refers to, so every reference to it sees the unit vector; a zero
        /// vector is left unchanged.
        /// </summary>
        public static void Normalize(ref Vector3 V)
        {
            float temp = Magnitude(V);
            if (temp != 0)
            {
                V.x /= temp;
                V.y /= temp;
                V.z /= temp;
            }
        }

        //for two vectors compute angle inbetween
        public static double Cos(Vector3 V1, Vector3 V2)
        {
            // Takes the absolute dot product, so the result lies in [0, 1] and 30 and 150 degrees
            // give the same value; returns 0 when either vector has near-zero length.
            double tmp = Math.Abs(Dot(V1, V2));
            double tmp2 = Magnitude(V1) * Magnitude(V2);
            if (Math.Abs(tmp2) < 0.00000001) { return 0.0; }
            else return tmp / tmp2;
        }

        //makes two other vectors orthogonal to this one and maps them from left to right
        //x axis is this one, then y,z in orthonormal basis
        public static void CreateCoordSystem(ref Vector3 x, ref Vector3 up, ref Vector3 y)
        {
            // x is changed in place to unit length. The incoming values of up and y are not used,
            // but up must not be null because its fields are written.
            Vector3.Normalize(ref x);
            up.x = 0.0f; up.y = 0.0f; up.z = 1.0f;
            // Falls back to the world x axis when x lies within 5 degrees of the z axis, where the
            // cross product below would be near zero; because Cos uses the absolute dot product,
            // this also covers x pointing near −z.
            if ((Math.Acos(Cos(x, up)) * 180.0 / 3.141) < 5.0)
            {
                up.x = 1.0f; up.y = 0.0f; up.z = 0.0f;
            }
            // Example: x = (1, 0, 0) keeps up = (0, 0, 1), gives y = up × x = (0, 1, 0), then up =
            // x × y = (0, 0, 1), so x, y, up form a right-handed orthonormal frame.
            y = Cross(up, x);
            Vector3.Normalize(ref y);
            up = Cross(x, y);
        }

        //rotation map:
        // [c , -s][x]
        // [s ,  c][x]
        public void RotateYRad(double rad)
        { 
            double ca = Math.Cos(rad);
            double sa = Math.Sin(rad);
            // The old values are saved because x is overwritten before z is computed; this is the
            // right-handed turn about y, x' = cos·x + sin·z and z' = −sin·x + cos·z.
            double tempX = this.x, tempZ = this.z;
            this.x = (float)(ca * tempX + sa * tempZ);
            this.z = (float)(-sa * tempX + ca * tempZ);
        }

        public void RotateXRad(double rad)
        {
            double ca = Math.Cos(rad);
            double sa = Math.Sin(rad);
            double tempY = this.y, tempZ = this.z;
            this.y = (float)(ca * tempY - sa * tempZ);
            this.z = (float)(sa * tempY + ca * tempZ);
        }

        public void RotateZRad(double rad)
        {
            double ca = Math.Cos(rad);
            double sa = Math.Sin(rad);
            double tempX = this.x, tempY = this.y;
            this.x = (float)(ca * tempX - sa * tempY);
            this.y = (float)(sa * tempX + ca * tempY);
        }

        public void RotateXDeg(double deg)
        {
            RotateXRad(deg * Math.PI / 180.0);
        }

        public void RotateYDeg(double deg)
        {
            RotateYRad(deg * Math.PI / 180.0);
        }
        public void RotateZDeg(double deg)
        {
            RotateZRad(deg * Math.PI / 180.0);
        }

        //rotate according to robot ABC angle convention: first around z, then around y, then around x
        public void RotateABCRad(double radA, double radB, double radC)
        {
            // Applies the z, then y, then x rotation to the vector, so the result is
            // Rx(radC)·Ry(radB)·Rz(radA)·v, with radA the z angle.
            Vector3 temp = new Vector3(this);
            temp.RotateZRad(radA); temp.RotateYRad(radB); temp.RotateXRad(radC);
            this.x = temp.x; this.y = temp.y; this.z = temp.z;
        }

        public void RotateABCDeg(Vector3 abc)
        {
            // abc.x, abc.y and abc.z are taken as A, B and C in degrees.
            double radA = abc.x / 180.0 * Math.PI;
            double radB = abc.y / 180.0 * Math.PI;
            double radC = abc.z / 180.0 * Math.PI;
            RotateABCRad(radA, radB, radC);
        }
    
        //general axis angle formula
        public void RotateFreeRad(Vector3 axis, double rad)
        {
            double ca = Math.Cos(rad);
            double sa = Math.Sin(rad);
            double tempX = this.x, tempY = this.y, tempZ = this.z;
            // Rodrigues rotation matrix applied to the saved old components; it is a pure rotation
            // only when axis has unit length, which is not checked.
            this.x = (float)(tempX * (axis.x * axis.x * (1.0 - ca) + ca) + tempY * (axis.x * axis.y * (1.0 - ca) - axis.z * sa) + tempZ * (axis.x * axis.z * (1.0 - ca) + axis.y * sa));
            this.y = (float)(tempX * (axis.y * axis.x * (1.0 - ca) + axis.z * sa) + tempY * (axis.y * axis.y * (1.0 - ca) + ca) + tempZ * (axis.y * axis.z * (1.0 - ca) - axis.x * sa));
            this.z = (float)(tempX * (axis.z * axis.x * (1.0 - ca) - axis.y * sa) + tempY * (axis.z * axis.y * (1.0 - ca) + axis.x * sa) + tempZ * (axis.z * axis.z * (1.0 - ca) + ca));
        }
        #endregion

        //serialize it
        public override string ToString()
        {
            return "( " + this.x.ToString("0.#") + " " + y.ToString("0.#") + " " + z.ToString("0.#") + ")";
        }

    }//end class Vector3

    //----------------------------------------------------
    //moving average over the last values
    //----------------------------------------------------
    public class FilterAverage
    {
        /// <summary>
        /// Ring buffer of the latest values: next is the slot to overwrite, count is how many slots
        /// are filled, and sum is the running total.
        /// </summary>
        private readonly double[] values;
        private int count;
        private int next;
        private double sum;

        /// <summary>
        /// window must be at least 1: a negative size throws on allocation, and with 0 the first
        /// GetNewAverage indexes the empty array and throws.
        /// </summary>
        public FilterAverage(int window)
        {
            this.values = new double[window];
        }

        // adds a value and returns the average of the last window values
        public double GetNewAverage(double value)
        {
            // Once the buffer is full, the oldest value, which sits at next, leaves the sum before
            // its slot is overwritten; until then count grows, so early averages divide by the
            // number of values seen. Example with window 3: inputs 3, 6, 9, 12 return 3, 4.5, 6
            // and 9.
            if (this.count == this.values.Length)
                this.sum -= this.values[this.next];
            else
                this.count++;
            this.values[this.next] = value;
            this.sum += value;
            this.next = (this.next + 1) % this.values.Length;
            return this.sum / this.count;
        }
    }//end class FilterAverage
 }//end namespace
