using WaveEngine.Framework.Graphics;
using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEditor.Viewport.EditorHelpers.Utils
{
    public static class Helpers
    {
        /// <summary>
        /// Returns the centroid of the given list of transforms
        /// </summary>
        public static Vector3 Centroid(List<Transform3D> transforms)
        {
            Vector3 centroid = Vector3.Zero;

            // Averages world positions; an empty list divides by zero and yields NaN components.
            foreach (Transform3D transform in transforms)
            {
                centroid = centroid + transform.Position;
            }

            centroid = centroid/transforms.Count;

            return centroid;

        }

        /// <summary>
        /// Returns the centroid of the given list of vectors
        /// </summary>
        public static Vector3 Centroid(List<Vector3> vectors)
        {
            Vector3 centroid = Vector3.Zero;

            foreach (Vector3 point in vectors)
            {
                centroid = centroid + point;
            }

            // Same as above; for (0,0,0) and (2,4,6) the result is (1,2,3).
            centroid = centroid / vectors.Count;

            return centroid;

        }

        /// <summary>
        /// Returns a scalar with the resulting projection of vector A over vector B
        /// </summary>
        /// <param name="vectorA">The vector to be projected</param>
        /// <param name="vectorB">The vector onto which we're projecting the vector A</param>
        public static float ProjectVectorAOverVectorB(Vector2 vectorA, Vector2 vectorB)
        {
            // Scalar projection, dot(A,B)/|B|; for A=(3,4) and B=(2,0) it gives 3. A zero-length B
            // divides by zero.
            return Vector2.Dot(vectorA, vectorB) / vectorB.Length();

        }

        /// <summary>
        /// Builds new detached Transform3D instances holding only the local position, rotation and
        /// orientation, so edits to the copies leave the originals unchanged.
        /// </summary>
        public static List<Transform3D> CopyTransformList(ref List<Transform3D> transformList)
        {
            List<Transform3D> copiedTransformList = new List<Transform3D>(transformList.Count);

            foreach (Transform3D transform3D in transformList)
            {
                copiedTransformList.Add(new Transform3D()
                {
                    LocalPosition = transform3D.LocalPosition,
                    LocalRotation = transform3D.LocalRotation,
                    LocalOrientation = transform3D.LocalOrientation
                });
            }

            return copiedTransformList;
        }
    }
}
