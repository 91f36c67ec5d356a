// Stand-in for Unity's Matrix4x4 (UnityEngine); written for this project, not Unity's code.
// Indexed [row, column]; points are column vectors (M * p).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        [InlineArray(16)]
        struct Elements
        {
            float _e0;
        }

        Elements _m;

        /// <summary>
        /// The index is row*4+column with no check on each axis, so [0,4] reads [1,0] and [0,5]
        /// reads [1,1]; Unity throws when the row or column lies outside 0 to 3.
        /// </summary>
        public float this[int row, int column]
        {
            get => _m[row * 4 + column];
            set => _m[row * 4 + column] = value;
        }

        public static Matrix4x4 identity
        {
            get
            {
                var m = new Matrix4x4();
                for (int i = 0; i < 4; i++)
                {
                    m[i, i] = 1;
                }
                return m;
            }
        }

        /// <summary>Translation * rotation * scale.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            var m = identity;
            var columns = new[] { q * new Vector3(s.x, 0, 0), q * new Vector3(0, s.y, 0), q * new Vector3(0, 0, s.z), pos };
            for (int c = 0; c < 4; c++)
            {
                m[0, c] = columns[c].x;
                m[1, c] = columns[c].y;
                m[2, c] = columns[c].z;
            }
            return m;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var m = new Matrix4x4();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return m;
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = this[3, 0] * p.x + this[3, 1] * p.y + this[3, 2] * p.z + this[3, 3];
            // A w of zero divides by 1 here, leaving the 3x4 result, while Unity divides by w and
            // gives infinite or NaN components.
            return MultiplyPoint3x4(p) / (w == 0 ? 1 : w);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(Row(0, p), Row(1, p), Row(2, p));
        }

        float Row(int r, Vector3 p) => this[r, 0] * p.x + this[r, 1] * p.y + this[r, 2] * p.z + this[r, 3];

        /// <summary>Gauss-Jordan inverse; a singular matrix gives the zero matrix, as in Unity.</summary>
        public Matrix4x4 inverse
        {
            get
            {
                var a = this;
                var inv = identity;
                for (int c = 0; c < 4; c++)
                {
                    int pivot = c;
                    for (int r = c + 1; r < 4; r++)
                    {
                        pivot = Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]) ? r : pivot;
                    }
                    if (Math.Abs(a[pivot, c]) < 1e-12f)
                    {
                        return new Matrix4x4();
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        (a[c, k], a[pivot, k]) = (a[pivot, k], a[c, k]);
                        (inv[c, k], inv[pivot, k]) = (inv[pivot, k], inv[c, k]);
                    }
                    float d = a[c, c];
                    for (int k = 0; k < 4; k++)
                    {
                        a[c, k] /= d;
                        inv[c, k] /= d;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        float f = a[r, c];
                        for (int k = 0; k < 4 && r != c; k++)
                        {
                            a[r, k] -= f * a[c, k];
                            inv[r, k] -= f * inv[c, k];
                        }
                    }
                }
                return inv;
            }
        }
    }
}
