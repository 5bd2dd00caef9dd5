namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A cone mesh along Y, its tip up, of unit height and diameter, centred on the origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class ConeMesh : MeshComponent
    {
        /// <summary>
        /// Creates the mesh of the shape.
        /// </summary>
        /// <returns>The mesh.</returns>
        protected override List<Mesh> CreateMeshes()
        {
            return new List<Mesh> { GeometricPrimitive.Cone(1, 1, 16).CreateMesh() };
        }
    }
}
