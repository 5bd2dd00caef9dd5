/*
 * Builds a teapot shape from bicubic Bézier patches held as two tables. Patches lists, for each of
 * 32 patches, 16 indices into ControlPoints, whose X, Y, Z triples lie in a Z-up frame.
 * CreateMeshes samples every patch on a 9 × 9 grid of parameters, placing each vertex with
 * Evaluate and shading it with Normal, then stitches the grid into triangles in one
 * GeometricPrimitive. Evaluate sums control points weighted by products of cubic Bernstein
 * polynomials, turns the result Y up and rescales it, and Normal crosses two tangents taken from
 * Evaluate's derivative mode. Nothing is cached: the mesh is rebuilt in full on each call.
 */
namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// The classic teapot mesh: Newell's 32 bicubic Bézier patches (rim, body, handle, spout, lid
    /// and bottom), each tessellated into a grid, of unit height, centred on the origin, its spout
    /// towards +X.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class TeapotMesh : MeshComponent
    {
        /// <summary>
        /// The number of segments along each side of a patch.
        /// </summary>
        private const int Tessellation = 8;

        /// <summary>
        /// The height of the control points (Z up, from 0).
        /// </summary>
        private const float DataHeight = 3.15f;

        /// <summary>
        /// The 16 control points of each patch, by index into <see cref="ControlPoints"/>, row by
        /// row.
        /// </summary>
        private static readonly ushort[] Patches =
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15,
            3, 16, 17, 18, 7, 19, 20, 21, 11, 22, 23, 24, 15, 25, 26, 27,
            18, 28, 29, 30, 21, 31, 32, 33, 24, 34, 35, 36, 27, 37, 38, 39,
            30, 40, 41, 0, 33, 42, 43, 4, 36, 44, 45, 8, 39, 46, 47, 12,
            12, 13, 14, 15, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59,
            15, 25, 26, 27, 51, 60, 61, 62, 55, 63, 64, 65, 59, 66, 67, 68,
            27, 37, 38, 39, 62, 69, 70, 71, 65, 72, 73, 74, 68, 75, 76, 77,
            39, 46, 47, 12, 71, 78, 79, 48, 74, 80, 81, 52, 77, 82, 83, 56,
            56, 57, 58, 59, 84, 85, 86, 87, 88, 89, 90, 91, 92, 93, 94, 95,
            59, 66, 67, 68, 87, 96, 97, 98, 91, 99, 100, 101, 95, 102, 103, 104,
            68, 75, 76, 77, 98, 105, 106, 107, 101, 108, 109, 110, 104, 111, 112, 113,
            77, 82, 83, 56, 107, 114, 115, 84, 110, 116, 117, 88, 113, 118, 119, 92,
            120, 121, 122, 123, 124, 125, 126, 127, 128, 129, 130, 131, 132, 133, 134, 135,
            123, 136, 137, 120, 127, 138, 139, 124, 131, 140, 141, 128, 135, 142, 143, 132,
            132, 133, 134, 135, 144, 145, 146, 147, 148, 149, 150, 151, 68, 152, 153, 154,
            135, 142, 143, 132, 147, 155, 156, 144, 151, 157, 158, 148, 154, 159, 160, 68,
            161, 162, 163, 164, 165, 166, 167, 168, 169, 170, 171, 172, 173, 174, 175, 176,
            164, 177, 178, 161, 168, 179, 180, 165, 172, 181, 182, 169, 176, 183, 184, 173,
            173, 174, 175, 176, 185, 186, 187, 188, 189, 190, 191, 192, 193, 194, 195, 196,
            176, 183, 184, 173, 188, 197, 198, 185, 192, 199, 200, 189, 196, 201, 202, 193,
            203, 203, 203, 203, 204, 205, 206, 207, 208, 208, 208, 208, 209, 210, 211, 212,
            203, 203, 203, 203, 207, 213, 214, 215, 208, 208, 208, 208, 212, 216, 217, 218,
            203, 203, 203, 203, 215, 219, 220, 221, 208, 208, 208, 208, 218, 222, 223, 224,
            203, 203, 203, 203, 221, 225, 226, 204, 208, 208, 208, 208, 224, 227, 228, 209,
            209, 210, 211, 212, 229, 230, 231, 232, 233, 234, 235, 236, 237, 238, 239, 240,
            212, 216, 217, 218, 232, 241, 242, 243, 236, 244, 245, 246, 240, 247, 248, 249,
            218, 222, 223, 224, 243, 250, 251, 252, 246, 253, 254, 255, 249, 256, 257, 258,
            224, 227, 228, 209, 252, 259, 260, 229, 255, 261, 262, 233, 258, 263, 264, 237,
            265, 265, 265, 265, 266, 267, 268, 269, 270, 271, 272, 273, 92, 119, 118, 113,
            265, 265, 265, 265, 269, 274, 275, 276, 273, 277, 278, 279, 113, 112, 111, 104,
            265, 265, 265, 265, 276, 280, 281, 282, 279, 283, 284, 285, 104, 103, 102, 95,
            265, 265, 265, 265, 282, 286, 287, 266, 285, 288, 289, 270, 95, 94, 93, 92,
        };

        /// <summary>
        /// The control points, X, Y and Z of each, Z up.
        /// </summary>
        private static readonly float[] ControlPoints =
        {
            1.4f, 0f, 2.4f, 1.4f, -0.784f, 2.4f, 0.784f, -1.4f, 2.4f, 0f, -1.4f, 2.4f,
            1.3375f, 0f, 2.53125f, 1.3375f, -0.749f, 2.53125f, 0.749f, -1.3375f, 2.53125f, 0f, -1.3375f, 2.53125f,
            1.4375f, 0f, 2.53125f, 1.4375f, -0.805f, 2.53125f, 0.805f, -1.4375f, 2.53125f, 0f, -1.4375f, 2.53125f,
            1.5f, 0f, 2.4f, 1.5f, -0.84f, 2.4f, 0.84f, -1.5f, 2.4f, 0f, -1.5f, 2.4f,
            -0.784f, -1.4f, 2.4f, -1.4f, -0.784f, 2.4f, -1.4f, 0f, 2.4f, -0.749f, -1.3375f, 2.53125f,
            -1.3375f, -0.749f, 2.53125f, -1.3375f, 0f, 2.53125f, -0.805f, -1.4375f, 2.53125f, -1.4375f, -0.805f, 2.53125f,
            -1.4375f, 0f, 2.53125f, -0.84f, -1.5f, 2.4f, -1.5f, -0.84f, 2.4f, -1.5f, 0f, 2.4f,
            -1.4f, 0.784f, 2.4f, -0.784f, 1.4f, 2.4f, 0f, 1.4f, 2.4f, -1.3375f, 0.749f, 2.53125f,
            -0.749f, 1.3375f, 2.53125f, 0f, 1.3375f, 2.53125f, -1.4375f, 0.805f, 2.53125f, -0.805f, 1.4375f, 2.53125f,
            0f, 1.4375f, 2.53125f, -1.5f, 0.84f, 2.4f, -0.84f, 1.5f, 2.4f, 0f, 1.5f, 2.4f,
            0.784f, 1.4f, 2.4f, 1.4f, 0.784f, 2.4f, 0.749f, 1.3375f, 2.53125f, 1.3375f, 0.749f, 2.53125f,
            0.805f, 1.4375f, 2.53125f, 1.4375f, 0.805f, 2.53125f, 0.84f, 1.5f, 2.4f, 1.5f, 0.84f, 2.4f,
            1.75f, 0f, 1.875f, 1.75f, -0.98f, 1.875f, 0.98f, -1.75f, 1.875f, 0f, -1.75f, 1.875f,
            2f, 0f, 1.35f, 2f, -1.12f, 1.35f, 1.12f, -2f, 1.35f, 0f, -2f, 1.35f,
            2f, 0f, 0.9f, 2f, -1.12f, 0.9f, 1.12f, -2f, 0.9f, 0f, -2f, 0.9f,
            -0.98f, -1.75f, 1.875f, -1.75f, -0.98f, 1.875f, -1.75f, 0f, 1.875f, -1.12f, -2f, 1.35f,
            -2f, -1.12f, 1.35f, -2f, 0f, 1.35f, -1.12f, -2f, 0.9f, -2f, -1.12f, 0.9f,
            -2f, 0f, 0.9f, -1.75f, 0.98f, 1.875f, -0.98f, 1.75f, 1.875f, 0f, 1.75f, 1.875f,
            -2f, 1.12f, 1.35f, -1.12f, 2f, 1.35f, 0f, 2f, 1.35f, -2f, 1.12f, 0.9f,
            -1.12f, 2f, 0.9f, 0f, 2f, 0.9f, 0.98f, 1.75f, 1.875f, 1.75f, 0.98f, 1.875f,
            1.12f, 2f, 1.35f, 2f, 1.12f, 1.35f, 1.12f, 2f, 0.9f, 2f, 1.12f, 0.9f,
            2f, 0f, 0.45f, 2f, -1.12f, 0.45f, 1.12f, -2f, 0.45f, 0f, -2f, 0.45f,
            1.5f, 0f, 0.225f, 1.5f, -0.84f, 0.225f, 0.84f, -1.5f, 0.225f, 0f, -1.5f, 0.225f,
            1.5f, 0f, 0.15f, 1.5f, -0.84f, 0.15f, 0.84f, -1.5f, 0.15f, 0f, -1.5f, 0.15f,
            -1.12f, -2f, 0.45f, -2f, -1.12f, 0.45f, -2f, 0f, 0.45f, -0.84f, -1.5f, 0.225f,
            -1.5f, -0.84f, 0.225f, -1.5f, 0f, 0.225f, -0.84f, -1.5f, 0.15f, -1.5f, -0.84f, 0.15f,
            -1.5f, 0f, 0.15f, -2f, 1.12f, 0.45f, -1.12f, 2f, 0.45f, 0f, 2f, 0.45f,
            -1.5f, 0.84f, 0.225f, -0.84f, 1.5f, 0.225f, 0f, 1.5f, 0.225f, -1.5f, 0.84f, 0.15f,
            -0.84f, 1.5f, 0.15f, 0f, 1.5f, 0.15f, 1.12f, 2f, 0.45f, 2f, 1.12f, 0.45f,
            0.84f, 1.5f, 0.225f, 1.5f, 0.84f, 0.225f, 0.84f, 1.5f, 0.15f, 1.5f, 0.84f, 0.15f,
            -1.6f, 0f, 2.025f, -1.6f, -0.3f, 2.025f, -1.5f, -0.3f, 2.25f, -1.5f, 0f, 2.25f,
            -2.3f, 0f, 2.025f, -2.3f, -0.3f, 2.025f, -2.5f, -0.3f, 2.25f, -2.5f, 0f, 2.25f,
            -2.7f, 0f, 2.025f, -2.7f, -0.3f, 2.025f, -3f, -0.3f, 2.25f, -3f, 0f, 2.25f,
            -2.7f, 0f, 1.8f, -2.7f, -0.3f, 1.8f, -3f, -0.3f, 1.8f, -3f, 0f, 1.8f,
            -1.5f, 0.3f, 2.25f, -1.6f, 0.3f, 2.025f, -2.5f, 0.3f, 2.25f, -2.3f, 0.3f, 2.025f,
            -3f, 0.3f, 2.25f, -2.7f, 0.3f, 2.025f, -3f, 0.3f, 1.8f, -2.7f, 0.3f, 1.8f,
            -2.7f, 0f, 1.575f, -2.7f, -0.3f, 1.575f, -3f, -0.3f, 1.35f, -3f, 0f, 1.35f,
            -2.5f, 0f, 1.125f, -2.5f, -0.3f, 1.125f, -2.65f, -0.3f, 0.9375f, -2.65f, 0f, 0.9375f,
            -2f, -0.3f, 0.9f, -1.9f, -0.3f, 0.6f, -1.9f, 0f, 0.6f, -3f, 0.3f, 1.35f,
            -2.7f, 0.3f, 1.575f, -2.65f, 0.3f, 0.9375f, -2.5f, 0.3f, 1.125f, -1.9f, 0.3f, 0.6f,
            -2f, 0.3f, 0.9f, 1.7f, 0f, 1.425f, 1.7f, -0.66f, 1.425f, 1.7f, -0.66f, 0.6f,
            1.7f, 0f, 0.6f, 2.6f, 0f, 1.425f, 2.6f, -0.66f, 1.425f, 3.1f, -0.66f, 0.825f,
            3.1f, 0f, 0.825f, 2.3f, 0f, 2.1f, 2.3f, -0.25f, 2.1f, 2.4f, -0.25f, 2.025f,
            2.4f, 0f, 2.025f, 2.7f, 0f, 2.4f, 2.7f, -0.25f, 2.4f, 3.3f, -0.25f, 2.4f,
            3.3f, 0f, 2.4f, 1.7f, 0.66f, 0.6f, 1.7f, 0.66f, 1.425f, 3.1f, 0.66f, 0.825f,
            2.6f, 0.66f, 1.425f, 2.4f, 0.25f, 2.025f, 2.3f, 0.25f, 2.1f, 3.3f, 0.25f, 2.4f,
            2.7f, 0.25f, 2.4f, 2.8f, 0f, 2.475f, 2.8f, -0.25f, 2.475f, 3.525f, -0.25f, 2.49375f,
            3.525f, 0f, 2.49375f, 2.9f, 0f, 2.475f, 2.9f, -0.15f, 2.475f, 3.45f, -0.15f, 2.5125f,
            3.45f, 0f, 2.5125f, 2.8f, 0f, 2.4f, 2.8f, -0.15f, 2.4f, 3.2f, -0.15f, 2.4f,
            3.2f, 0f, 2.4f, 3.525f, 0.25f, 2.49375f, 2.8f, 0.25f, 2.475f, 3.45f, 0.15f, 2.5125f,
            2.9f, 0.15f, 2.475f, 3.2f, 0.15f, 2.4f, 2.8f, 0.15f, 2.4f, 0f, 0f, 3.15f,
            0.8f, 0f, 3.15f, 0.8f, -0.45f, 3.15f, 0.45f, -0.8f, 3.15f, 0f, -0.8f, 3.15f,
            0f, 0f, 2.85f, 0.2f, 0f, 2.7f, 0.2f, -0.112f, 2.7f, 0.112f, -0.2f, 2.7f,
            0f, -0.2f, 2.7f, -0.45f, -0.8f, 3.15f, -0.8f, -0.45f, 3.15f, -0.8f, 0f, 3.15f,
            -0.112f, -0.2f, 2.7f, -0.2f, -0.112f, 2.7f, -0.2f, 0f, 2.7f, -0.8f, 0.45f, 3.15f,
            -0.45f, 0.8f, 3.15f, 0f, 0.8f, 3.15f, -0.2f, 0.112f, 2.7f, -0.112f, 0.2f, 2.7f,
            0f, 0.2f, 2.7f, 0.45f, 0.8f, 3.15f, 0.8f, 0.45f, 3.15f, 0.112f, 0.2f, 2.7f,
            0.2f, 0.112f, 2.7f, 0.4f, 0f, 2.55f, 0.4f, -0.224f, 2.55f, 0.224f, -0.4f, 2.55f,
            0f, -0.4f, 2.55f, 1.3f, 0f, 2.55f, 1.3f, -0.728f, 2.55f, 0.728f, -1.3f, 2.55f,
            0f, -1.3f, 2.55f, 1.3f, 0f, 2.4f, 1.3f, -0.728f, 2.4f, 0.728f, -1.3f, 2.4f,
            0f, -1.3f, 2.4f, -0.224f, -0.4f, 2.55f, -0.4f, -0.224f, 2.55f, -0.4f, 0f, 2.55f,
            -0.728f, -1.3f, 2.55f, -1.3f, -0.728f, 2.55f, -1.3f, 0f, 2.55f, -0.728f, -1.3f, 2.4f,
            -1.3f, -0.728f, 2.4f, -1.3f, 0f, 2.4f, -0.4f, 0.224f, 2.55f, -0.224f, 0.4f, 2.55f,
            0f, 0.4f, 2.55f, -1.3f, 0.728f, 2.55f, -0.728f, 1.3f, 2.55f, 0f, 1.3f, 2.55f,
            -1.3f, 0.728f, 2.4f, -0.728f, 1.3f, 2.4f, 0f, 1.3f, 2.4f, 0.224f, 0.4f, 2.55f,
            0.4f, 0.224f, 2.55f, 0.728f, 1.3f, 2.55f, 1.3f, 0.728f, 2.55f, 0.728f, 1.3f, 2.4f,
            1.3f, 0.728f, 2.4f, 0f, 0f, 0f, 1.425f, 0f, 0f, 1.425f, 0.798f, 0f,
            0.798f, 1.425f, 0f, 0f, 1.425f, 0f, 1.5f, 0f, 0.075f, 1.5f, 0.84f, 0.075f,
            0.84f, 1.5f, 0.075f, 0f, 1.5f, 0.075f, -0.798f, 1.425f, 0f, -1.425f, 0.798f, 0f,
            -1.425f, 0f, 0f, -0.84f, 1.5f, 0.075f, -1.5f, 0.84f, 0.075f, -1.5f, 0f, 0.075f,
            -1.425f, -0.798f, 0f, -0.798f, -1.425f, 0f, 0f, -1.425f, 0f, -1.5f, -0.84f, 0.075f,
            -0.84f, -1.5f, 0.075f, 0f, -1.5f, 0.075f, 0.798f, -1.425f, 0f, 1.425f, -0.798f, 0f,
            0.84f, -1.5f, 0.075f, 1.5f, -0.84f, 0.075f,
        };

        /// <summary>
        /// Creates the mesh of the shape: a grid of vertices on each patch, its normals from the
        /// patch's tangents.
        /// </summary>
        /// <returns>The mesh.</returns>
        protected override List<Mesh> CreateMeshes()
        {
            // One GeometricPrimitive collects every patch's vertices and triangles, so the result
            // is a single mesh.
            var result = new GeometricPrimitive();
            // Vertices per grid row: each side has Tessellation + 1 samples so that both edges, at
            // parameter 0 and 1, are included.
            int stride = Tessellation + 1;
            for (int patch = 0; patch < Patches.Length / 16; patch++)
            {
                // Before this patch's vertices are added, CurrentVertex is taken as the index its
                // first vertex will get, and the triangle indices below are offset by it. Patches
                // share no vertices, so a seam between two patches stores its vertices once per
                // patch.
                int first = result.CurrentVertex;
                for (int i = 0; i <= Tessellation; i++)
                {
                    for (int j = 0; j <= Tessellation; j++)
                    {
                        // Dividing by Tessellation gives exactly 0 and 1 at the ends, so the
                        // grid's corners land on the patch's corner control points; for i = 4, u =
                        // 0.5.
                        float u = (float)i / Tessellation;
                        float v = (float)j / Tessellation;
                        // i runs along u (control rows) and j along v (columns), and the texture
                        // coordinate takes v as X and u as Y. The vertex for (i, j) gets index
                        // first + i * stride + j, the order the triangle loop below relies on.
                        result.AddVertex(Evaluate(patch, u, v, false, false), Normal(patch, u, v), new Vector2(v, u));
                    }
                }

                for (int i = 0; i < Tessellation; i++)
                {
                    for (int j = 0; j < Tessellation; j++)
                    {
                        // Worked for the first cell of the first patch (first = 0, stride = 9): a
                        // = 0 gives triangles (0, 9, 1) and (9, 10, 1), the two halves of the
                        // square between grid points (0,0), (1,0), (0,1) and (1,1).
                        int a = first + (i * stride) + j;
                        result.AddTriangle(a, a + stride, a + 1);
                        // Both triangles wind the same way around the cell, so the whole patch
                        // faces one side. The loops stop one short of Tessellation because a +
                        // stride + 1 must stay inside the patch's grid.
                        result.AddTriangle(a + stride, a + stride + 1, a + 1);
                    }
                }
            }

            return new List<Mesh> { result.CreateMesh() };
        }

        /// <summary>
        /// Gets the outward normal of a patch at a point. Where a side of the patch shrinks to a
        /// point (the tips of the lid and the bottom) the tangents vanish, and the normal is taken a
        /// little way inside the patch.
        /// </summary>
        private static Vector3 Normal(int patch, float u, float v)
        {
            // Crosses dP/dv with dP/du. The axis turn in Evaluate is a rotation (determinant 1),
            // so it keeps the sense the two tangents give. Derivatives skip the centring shift and
            // share the division by DataHeight, which Normalize removes.
            Vector3 normal = Vector3.Cross(Evaluate(patch, u, v, false, true), Evaluate(patch, u, v, true, false));
            // Where a patch's first control row is one index repeated four times, as 203 and 265
            // are in Patches, the whole u = 0 side is that single point. There dP/dv is zero and
            // the cross product vanishes; a squared length under 1e-8 means a normal shorter than
            // 1e-4.
            if (normal.LengthSquared() < 1e-8f)
            {
                // Moves u 1% of the way toward 0.5, so u = 0 is sampled at u = 0.005, just off the
                // collapsed side. Only u is moved because every collapsed side in Patches is a u =
                // 0 side.
                normal = Vector3.Cross(Evaluate(patch, MathHelper.Lerp(u, 0.5f, 0.01f), v, false, true), Evaluate(patch, MathHelper.Lerp(u, 0.5f, 0.01f), v, true, false));
            }

            normal.Normalize();
            return normal;
        }

        /// <summary>
        /// Evaluates a patch, or its derivative along u or v, at a point, turned Y up and scaled to
        /// unit height.
        /// </summary>
        private static Vector3 Evaluate(int patch, float u, float v, bool derivativeU, bool derivativeV)
        {
            Vector3 sum = Vector3.Zero;
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    // Row weights come from u and column weights from v; a derivative flag swaps
                    // that factor's polynomial for its derivative. At u = v = 0.5 each weight is a
                    // product of 0.125 or 0.375, and the 16 weights add up to 1.
                    float weight = Bernstein(row, u, derivativeU) * Bernstein(column, v, derivativeV);
                    // Worked: patch 1, row 0, column 1 reads Patches[17], which is 16, so that
                    // point's X, Y, Z start at ControlPoints[48].
                    int point = Patches[(patch * 16) + (row * 4) + column] * 3;
                    // (X, Z, -Y) makes the data's Z the height and its Y the negated depth.
                    sum += new Vector3(ControlPoints[point], ControlPoints[point + 2], -ControlPoints[point + 1]) * weight;
                }
            }

            // The centring shift applies to positions only, since the derivative of a constant is
            // zero.
            if (!derivativeU && !derivativeV)
            {
                sum.Y -= DataHeight / 2;
            }

            // Worked: patch 0 at u = v = 0 is control point 0, (1.4, 0, 2.4). It becomes (1.4,
            // 2.4, 0), then (1.4, 0.825, 0) after the shift, and about (0.444, 0.262, 0) after
            // dividing by 3.15.
            return sum / DataHeight;
        }

        /// <summary>
        /// Gets a cubic Bernstein polynomial, or its derivative, at a parameter.
        /// </summary>
        private static float Bernstein(int index, float t, bool derivative)
        {
            // With s = 1 - t the four basis functions are s³, 3ts², 3t²s and t³; for any t they
            // sum to 1.
            float s = 1 - t;
            switch (index)
            {
                case 0: return derivative ? -3 * s * s : s * s * s;
                // By the product rule, the derivative of 3ts² is 3s² + 3t·2s·(-1).
                case 1: return derivative ? (3 * s * s) - (6 * t * s) : 3 * t * s * s;
                case 2: return derivative ? (6 * t * s) - (3 * t * t) : 3 * t * t * s;
                // default covers index 3; Evaluate's loops pass only 0 to 3, so no other index
                // reaches here.
                default: return derivative ? 3 * t * t : t * t * t;
            }
        }
    }
}
