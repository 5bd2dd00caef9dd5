/*
 * Packs the arguments for one physics shape into a dictionary keyed by PropertyType, so one
 * constructor can describe every shape kind it handles. The ShapeType picks a case that checks the
 * exact argument count and then stores each argument, by position, under a fixed key. Values are
 * kept as boxed objects with no type check, so callers and readers must agree on each key's type.
 * Simulation3D, for example, passes floats for Box and Sphere, and vectors, arrays and a
 * quaternion for the meshes. Both properties are set only here.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Common.Math;

namespace WaveEngine.Physics
{
    /// <summary>
    /// This class stores Physics shape 
    /// </summary>
    public class PhysicsShape
    {
        /// <summary>
        /// Gets shape type.
        /// </summary>
        /// <remarks>
        /// It is the Physics Shape form. For exmpale, rectangle or circle.
        /// </remarks>
        public ShapeType ShapeType { get; private set; }

        /// <summary>
        /// Gets shape properties.
        /// </summary>
        /// <remarks>
        /// For example, if de form is a rectangle, the properties are: height and width.
        /// </remarks>
        public Dictionary<PropertyType, Object> Properties { get; private set; }

        /// <summary>
        /// Creates a new PhisysShape
        /// </summary>
        /// <param name="shapeType">Form type.</param>
        /// <param name="parameters">Its properties.</param>
        public PhysicsShape(ShapeType shapeType, params object[] parameters)
        {
            this.ShapeType = shapeType;
            this.Properties = new Dictionary<PropertyType, Object>();
            // Each case checks the exact argument count before any Add and throws
            // ArgumentException on a mismatch, so a Box given two values fails instead of storing
            // a partial shape.
            switch (shapeType)
            {
                case ShapeType.Rectangle:
                    if (parameters.Length != 5)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // Rectangle takes width, height, rotation, then origin x and y. Circle below
                    // takes rotation last instead, so the two cannot share one argument list.
                    this.Properties.Add(PropertyType.Width, parameters[0]); // Width
                    this.Properties.Add(PropertyType.Height, parameters[1]); // Height
                    this.Properties.Add(PropertyType.Rotation, parameters[2]); // Rotation
                    this.Properties.Add(PropertyType.xOrigin, parameters[3]); // XOrigin
                    this.Properties.Add(PropertyType.yOrigin, parameters[4]); // YOrigin

                    break;

                case ShapeType.Circle:
                    if (parameters.Length != 4)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // Radius comes first and rotation fourth, after both origin values.
                    this.Properties.Add(PropertyType.Radius, parameters[0]); // Radius
                    this.Properties.Add(PropertyType.xOrigin, parameters[1]); // XOrigin
                    this.Properties.Add(PropertyType.yOrigin, parameters[2]); // YOrigin
                    this.Properties.Add(PropertyType.Rotation, parameters[3]); // Rotation
                    break;

                case ShapeType.Ellipse:
                    if (parameters.Length != 2)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // Ellipse stores only its two radii and adds no origin or rotation keys, so
                    // anything looking those up must expect them to be absent.
                    this.Properties.Add(PropertyType.xRadius, parameters[0]); // xRadius
                    this.Properties.Add(PropertyType.yRadius, parameters[1]); // yRadius
                    break;

                case ShapeType.Polygon:
                    if (parameters.Length != 1)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // The single argument is stored as is, one object holding all vertices.
                    this.Properties.Add(PropertyType.Vertices, parameters[0]); // Vertices
                    break;

                case ShapeType.Box:
                    if (parameters.Length != 3)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // CreateBox passes size.X, size.Y and size.Z, so a size of (2, 1, 3) gives
                    // Width 2, Height 1 and Length 3.
                    this.Properties.Add(PropertyType.Width, parameters[0]); // Width
                    this.Properties.Add(PropertyType.Height, parameters[1]); // Height
                    this.Properties.Add(PropertyType.Length, parameters[2]); // Length
                    break;

                case ShapeType.Sphere:
                    if (parameters.Length != 1)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    this.Properties.Add(PropertyType.Radius, parameters[0]); // Radius
                    break;

                // Capsule and Cone share one layout: length first, then radius.
                case ShapeType.Capsule:
                case ShapeType.Cone:
                    if (parameters.Length != 2)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    this.Properties.Add(PropertyType.Length, parameters[0]); // Length
                    this.Properties.Add(PropertyType.Radius, parameters[1]); // Radius
                    break;

                case ShapeType.MobileMesh:
                    if (parameters.Length != 3)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // CreateTriangleMesh passes a Vector3 array, an int array and a Vector3 scale.
                    // The whole scale vector lands under xScale, and no yScale is set.
                    this.Properties.Add(PropertyType.Vertices, parameters[0]); // Vertices
                    this.Properties.Add(PropertyType.Indices, parameters[1]); // Indices
                    this.Properties.Add(PropertyType.xScale, parameters[2]); // Scale
                    break;
                case ShapeType.StaticMesh:
                    if (parameters.Length != 5)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // StaticMesh keeps its transform in the shape itself: the full position vector
                    // goes under xOrigin, the quaternion under Rotation and the scale vector under
                    // xScale.
                    this.Properties.Add(PropertyType.Vertices, parameters[0]); // Vertices
                    this.Properties.Add(PropertyType.Indices, parameters[1]); // Indices
                    this.Properties.Add(PropertyType.xOrigin, parameters[2]); // Position
                    this.Properties.Add(PropertyType.Rotation, parameters[3]); // Orientation
                    this.Properties.Add(PropertyType.xScale, parameters[4]); // Scale
                    break;

                case ShapeType.Texture:
                    if (parameters.Length != 4)
                    {
                        throw new System.ArgumentException("Error invalid number of parameters");
                    }

                    // Texture stores its first argument under BooleanArray and its size under
                    // Width. Unlike the meshes, it splits scale into separate xScale and yScale
                    // entries.
                    this.Properties.Add(PropertyType.BooleanArray, parameters[0]); // Map String
                    this.Properties.Add(PropertyType.Width, parameters[1]); // Size

                    this.Properties.Add(PropertyType.xScale, parameters[2]); // xScale
                    this.Properties.Add(PropertyType.yScale, parameters[3]); // yScale
                    break;

                // Any ShapeType value without a case here throws, so a new enum member needs its
                // own case before a shape of that kind can be built.
                default:
                    throw new System.ArgumentException("Invalid shape.");
            }
        }

        /// <summary>
        /// This enum indicates the property type
        /// </summary>
        public enum PropertyType
        {
            /// <summary>
            /// Edge
            /// </summary>
            Edge,

            /// <summary>
            /// Radius
            /// </summary>
            Radius,

            /// <summary>
            /// Width
            /// </summary>
            Width,

            /// <summary>
            /// Height
            /// </summary>
            Height,

            /// <summary>
            /// Rotation
            /// </summary>
            Rotation,

            /// <summary>
            /// Length
            /// </summary>
            Length,

            xRadius,
            yRadius,
            xOrigin,
            yOrigin,
            /// <summary>
            /// Shared by MobileMesh, StaticMesh and Texture; only Texture also sets yScale.
            /// </summary>
            xScale,
            yScale,
            /// <summary>
            /// Holds one object for Polygon, MobileMesh and StaticMesh, and the two mesh shapes
            /// pair it with Indices.
            /// </summary>
            Vertices,
            Indices,
            BooleanArray
        }
    }
}
