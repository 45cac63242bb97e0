// Stand-in for the host's math types: plain values, written from the add-in's calls.
using System.Globalization;
using System.Linq;

namespace ABB.Robotics.Math
{
    public struct Vector3
    {
        public double x, y, z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// A 4x4 matrix, row by row; a new matrix is the identity.
    /// </summary>
    public class Matrix4
    {
        public double[] Values = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public override string ToString()
        {
            return string.Join(" ", Values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
