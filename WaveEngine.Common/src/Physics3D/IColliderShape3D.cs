using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A collider shape of a 3D body.
    /// </summary>
    public interface IColliderShape3D : IDisposable
    {
        /// <summary>
        /// Gets or sets the user data.
        /// </summary>
        object UserData { get; set; }

        /// <summary>
        /// Gets or sets the local scaling.
        /// </summary>
        Vector3 LocalScaling { get; set; }

        /// <summary>
        /// Gets the physics engine's collider.
        /// </summary>
        object InternalCollider { get; }

        /// <summary>
        /// Gets or sets the transform of the collider relative to its body.
        /// </summary>
        Matrix OffsetTransform { get; set; }

        /// <summary>
        /// Gets or sets the collision margin.
        /// </summary>
        float Margin { get; set; }
    }

    /// <summary>
    /// A box collider.
    /// </summary>
    public interface IBoxColliderShape3D : IColliderShape3D
    {
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        Vector3 Size { get; set; }
    }

    /// <summary>
    /// A sphere collider.
    /// </summary>
    public interface ISphereColliderShape3D : IColliderShape3D
    {
        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        float Radius { get; set; }
    }

    /// <summary>
    /// A capsule collider.
    /// </summary>
    public interface ICapsuleColliderShape3D : IColliderShape3D
    {
        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        float Radius { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        float Height { get; set; }
    }

    /// <summary>
    /// A cone collider.
    /// </summary>
    public interface IConeColliderShape3D : IColliderShape3D
    {
        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        float Radius { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        float Height { get; set; }
    }

    /// <summary>
    /// A cylinder collider.
    /// </summary>
    public interface ICylinderColliderShape3D : IColliderShape3D
    {
        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        float Radius { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        float Height { get; set; }
    }

    /// <summary>
    /// A collider made from a mesh, as a triangle mesh or as its convex hull.
    /// </summary>
    public interface IMeshColliderShape3D : IColliderShape3D
    {
        /// <summary>
        /// Gets or sets a value indicating whether the collider is the convex hull of the mesh.
        /// </summary>
        bool Convex { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        Vector3 Size { get; set; }

        /// <summary>
        /// Gets or sets the mesh.
        /// </summary>
        Graphics.Mesh Mesh { get; set; }
    }
}
