using Wave = WaveEngine.Common.Math;

namespace WaveEngine.Box2D
{
    /// <summary>
    /// Class for testing geometry collisions (points, circles and polygons).
    /// </summary>
    public class Box2DCollideHelper
    {
        /// <summary>
        /// Indexed as [type of A, type of B], with 0 for b2PolygonShape and 1 for any other shape.
        /// Each entry casts to its expected types and does nothing if a cast fails.
        /// </summary>
        private CollideShapesDelegate[,] collisionMatrix;

        private Box2DSimulation simulation;
        /// <summary>
        /// These objects are reused across calls instead of being allocated per test, so calls on
        /// one instance must not run concurrently.
        /// </summary>
        private global::Box2D.b2Transform cachedTransformA;
        private global::Box2D.b2Transform cachedTransformB;
        private global::Box2D.b2Manifold cachedManifold;
        private global::Box2D.b2AABB cachedRectangleA;
        private global::Box2D.b2AABB cachedRectangleB;

        /// <summary>
        /// Initializes a new instance of the <see cref="Box2DCollideHelper"/> class.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        public Box2DCollideHelper(Box2DSimulation simulation)
        {
            this.simulation = simulation;

            this.collisionMatrix = new CollideShapesDelegate[2, 2];
            this.collisionMatrix[0, 0] = new CollideShapesDelegate(this.PolygonToPolygonCollide);
            this.collisionMatrix[0, 1] = new CollideShapesDelegate(this.PolygonToCircleCollide);
            this.collisionMatrix[1, 0] = new CollideShapesDelegate(this.CircleToPolygonCollide);
            this.collisionMatrix[1, 1] = new CollideShapesDelegate(this.CircleToCircleCollide);

            this.cachedTransformA = new global::Box2D.b2Transform();
            this.cachedTransformB = new global::Box2D.b2Transform();
            this.cachedManifold = new global::Box2D.b2Manifold();
            this.cachedRectangleA = new global::Box2D.b2AABB();
            this.cachedRectangleB = new global::Box2D.b2AABB();
        }

        #region Points
        /// <summary>
        /// Tests if a shape contains a point.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="point">The point.</param>
        /// <param name="shapePosition">The position of the shape in WorldCoordSystem units.</param>
        /// <param name="shapeAngle">The angle, in radians, of the shape.</param>
        /// <returns>
        ///   <c>true</c> if the shape contains the point; otherwise <c>false</c> .
        /// </returns>
        public bool TestPoint(
            Box2DColliderShape shape,
            ref Wave.Vector2 point,
            ref Wave.Vector2 shapePosition,
            float shapeAngle)
        {
            // The position and the point are in engine units and are scaled into Box2D units here;
            // the angle is in radians.
            Box2DConverters.SetFromWave(this.cachedTransformA, ref shapePosition, shapeAngle, this.simulation.WorldScale);

            var box2DShapes = shape.GetAllShapes();
            // A shape with no Box2D parts, such as an edge collider with no vertices, contains
            // nothing.
            if (box2DShapes == null)
            {
                return false;
            }

            for (int i = 0; i < box2DShapes.Length; i++)
            {
                var box2DShape = box2DShapes[i];
                // Returns true as soon as any part contains the point.
                if (box2DShape.TestPoint(this.cachedTransformA, Box2DConverters.ToBox2D(point, this.simulation.WorldScale)))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Rectangle
        /// <summary>
        /// Checks if a rectangle is overlapped with a collider.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="rectangle">The rectangle to check.</param>
        /// <param name="shapePosition">The position of the shape in WorldCoordSystem units.</param>
        /// <param name="shapeAngle">The angle, in radians, of the shape.</param>
        /// <returns>
        ///   <c>true</c> if the shape is overlapping with the rectangle; otherwise <c>false</c> .
        /// </returns>
        public bool TestRectangle(
            Box2DColliderShape shape,
            ref Wave.RectangleF rectangle,
            ref Wave.Vector2 shapePosition,
            float shapeAngle)
        {
            Box2DConverters.SetFromWave(this.cachedRectangleA, ref rectangle, this.simulation.WorldScale);
            Box2DConverters.SetFromWave(this.cachedTransformA, ref shapePosition, shapeAngle, this.simulation.WorldScale);

            var box2DShapes = shape.GetAllShapes();
            if (box2DShapes == null)
            {
                return false;
            }

            for (int i = 0; i < box2DShapes.Length; i++)
            {
                var box2DShape = box2DShapes[i];
                // Each array element is a separate shape, so child index 0 is used for all of
                // them.
                box2DShape.ComputeAABB(this.cachedRectangleB, this.cachedTransformA, 0);

                // b2TestOverlap is true when the query rectangle overlaps this part's bounding box.
                if (global::Box2D.Box2D.b2TestOverlap(this.cachedRectangleA, this.cachedRectangleB))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Shape
        /// <summary>
        /// Tests if a shape is colliding with other one.
        /// </summary>
        /// <param name="shapeA">The shape a.</param>
        /// <param name="positionA">The position of the shape a in WorldCoordSystem units.</param>
        /// <param name="angleA">The angle, in radians, of the shape a.</param>
        /// <param name="shapeB">The shape b.</param>
        /// <param name="positionB">The position of the shape b in WorldCoordSystem units.</param>
        /// <param name="angleB">The angle, in radians, of the shape b.</param>
        /// <returns>
        ///   <c>true</c> if the shape a is colliding with shape b; otherwise <c>false</c> .
        /// </returns>
        public bool TestShapeCollide(
            Box2DColliderShape shapeA,
            Wave.Vector2 positionA,
            float angleA,
            Box2DColliderShape shapeB,
            Wave.Vector2 positionB,
            float angleB)
        {
            Box2DConverters.SetFromWave(this.cachedTransformA, ref positionA, angleA, this.simulation.WorldScale);
            Box2DConverters.SetFromWave(this.cachedTransformB, ref positionB, angleB, this.simulation.WorldScale);

            var box2DShapesA = shapeA.GetAllShapes();
            var box2DShapesB = shapeB.GetAllShapes();

            // Both are really shapes
            if (box2DShapesA != null && box2DShapesB != null)
            {
                for (int i = 0; i < box2DShapesA.Length; i++)
                {
                    var box2DShapeA = box2DShapesA[i];
                    // Any shape that is not a polygon takes the circle row of the matrix.
                    int firstType = box2DShapeA is global::Box2D.b2PolygonShape ? 0 : 1;

                    for (int j = 0; j < box2DShapesB.Length; j++)
                    {
                        var box2DShapeB = box2DShapesB[j];
                        int secondType = box2DShapeB is global::Box2D.b2PolygonShape ? 0 : 1;

                        // Each delegate writes its result into the shared manifold.
                        this.cachedManifold.pointCount = 0;
                        this.collisionMatrix[firstType, secondType](this.cachedManifold, box2DShapeA, this.cachedTransformA, box2DShapeB, this.cachedTransformB);

                        // Contact points in the manifold mean the pair touches, and the first such
                        // pair ends the search.
                        if (this.cachedManifold.pointCount > 0)
                        {
                            return true;
                        }
                    }
                }
            }

            // Also false when either shape has no Box2D parts.
            return false;
        }
        #endregion

        #region Hit test functions
        /// <summary>
        /// Tests if circle a is colliding with circle b.
        /// </summary>
        /// <param name="manifold">The manifold.</param>
        /// <param name="shapeA">The shape a.</param>
        /// <param name="transformA">The transform a.</param>
        /// <param name="shapeB">The shape b.</param>
        /// <param name="transformB">The transform b.</param>
        private void CircleToCircleCollide(
            global::Box2D.b2Manifold manifold,
            global::Box2D.b2Shape shapeA,
            global::Box2D.b2Transform transformA,
            global::Box2D.b2Shape shapeB,
            global::Box2D.b2Transform transformB)
        {
            var firstCircle = shapeA as global::Box2D.b2CircleShape;
            var secondCircle = shapeB as global::Box2D.b2CircleShape;

            if (firstCircle == null || secondCircle == null)
            {
                return;
            }

            global::Box2D.Box2D.b2CollideCircles(
                manifold,
                firstCircle,
                transformA,
                secondCircle,
                transformB);
        }

        /// <summary>
        /// Tests if circle is colliding with a polygon.
        /// </summary>
        /// <param name="manifold">The manifold.</param>
        /// <param name="shapeA">The shape a.</param>
        /// <param name="transformA">The transform a.</param>
        /// <param name="shapeB">The shape b.</param>
        /// <param name="transformB">The transform b.</param>
        private void CircleToPolygonCollide(
            global::Box2D.b2Manifold manifold,
            global::Box2D.b2Shape shapeA,
            global::Box2D.b2Transform transformA,
            global::Box2D.b2Shape shapeB,
            global::Box2D.b2Transform transformB)
        {
            var circle = shapeA as global::Box2D.b2CircleShape;
            var polygon = shapeB as global::Box2D.b2PolygonShape;

            if (circle == null || polygon == null)
            {
                return;
            }

            // Box2D offers only polygon-and-circle with the polygon first, so the shapes are
            // swapped, and the transforms with them, keeping each transform paired with its own
            // shape.
            global::Box2D.Box2D.b2CollidePolygonAndCircle(
                manifold,
                polygon,
                transformB,
                circle,
                transformA);
        }

        /// <summary>
        /// Tests if a polygon is colliding with a circle.
        /// </summary>
        /// <param name="manifold">The manifold.</param>
        /// <param name="shapeA">The shape a.</param>
        /// <param name="transformA">The transform a.</param>
        /// <param name="shapeB">The shape b.</param>
        /// <param name="transformB">The transform b.</param>
        private void PolygonToCircleCollide(
            global::Box2D.b2Manifold manifold,
            global::Box2D.b2Shape shapeA,
            global::Box2D.b2Transform transformA,
            global::Box2D.b2Shape shapeB,
            global::Box2D.b2Transform transformB)
        {
            var polygon = shapeA as global::Box2D.b2PolygonShape;
            var circle = shapeB as global::Box2D.b2CircleShape;

            if (polygon == null || circle == null)
            {
                return;
            }

            global::Box2D.Box2D.b2CollidePolygonAndCircle(
                manifold,
                polygon,
                transformA,
                circle,
                transformB);
        }

        /// <summary>
        /// Tests if a polygon is colliding with other one.
        /// </summary>
        /// <param name="manifold">The manifold.</param>
        /// <param name="shapeA">The shape a.</param>
        /// <param name="transformA">The transform a.</param>
        /// <param name="shapeB">The shape b.</param>
        /// <param name="transformB">The transform b.</param>
        private void PolygonToPolygonCollide(
           global::Box2D.b2Manifold manifold,
           global::Box2D.b2Shape shapeA,
           global::Box2D.b2Transform transformA,
           global::Box2D.b2Shape shapeB,
           global::Box2D.b2Transform transformB)
        {
            var firstPolygon = shapeA as global::Box2D.b2PolygonShape;
            var secondPolygon = shapeB as global::Box2D.b2PolygonShape;

            if (firstPolygon == null || secondPolygon == null)
            {
                return;
            }

            global::Box2D.Box2D.b2CollidePolygons(
                manifold,
                firstPolygon,
                transformA,
                secondPolygon,
                transformB);
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Common signature for the collisionMatrix entries; the manifold is the output.
        /// </summary>
        private delegate void CollideShapesDelegate(
            global::Box2D.b2Manifold manifold,
            global::Box2D.b2Shape shapeA,
            global::Box2D.b2Transform transformA,
            global::Box2D.b2Shape shapeB,
            global::Box2D.b2Transform transformB);
        #endregion
    }
}
