using System;
using System.Collections.Generic;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// Factory to get <see cref="AnimationCurveEvaluator{T}"/>.
    /// </summary>
    public static class AnimationCurveEvaluatorFactory
    {
        #region Static Initializer
        /// <summary>
        /// Each built-in value type is registered once when the factory is first used; a second
        /// evaluator for the same type makes Dictionary.Add throw.
        /// </summary>
        static AnimationCurveEvaluatorFactory()
        {
            AddEvaluator(new AnimationCurveEvaluatorFloat());
            AddEvaluator(new AnimationCurveEvaluatorVector2());
            AddEvaluator(new AnimationCurveEvaluatorVector3());
            AddEvaluator(new AnimationCurveEvaluatorVector4());
            AddEvaluator(new AnimationCurveEvaluatorQuaternion());
            AddEvaluator(new AnimationCurveEvaluatorFloatArray());
        }
        #endregion
        private static Dictionary<Type, AnimationCurveEvaluator> curveEvaluators = new Dictionary<Type, AnimationCurveEvaluator>();

        /// <summary>
        /// Adds the evaluator of type <typeparam name="T"></typeparam>.
        /// </summary>
        /// <typeparam name="T">The value type of the evaluator</typeparam>
        /// <param name="evaluator">The evaluator.</param>
        public static void AddEvaluator<T>(AnimationCurveEvaluator<T> evaluator)
        {
            // Evaluators are keyed by EvaluatedType, which is typeof(T); registering a duplicate
            // throws ArgumentException.
            curveEvaluators.Add(evaluator.EvaluatedType, evaluator);
        }

        /// <summary>
        /// Gets the evaluator of type <typeparam name="T"></typeparam>
        /// </summary>
        /// <typeparam name="T">The value type of the evaluator</typeparam>
        /// <returns>The evaluator (or null if does not exist)</returns>
        public static AnimationCurveEvaluator<T> GetEvaluator<T>()
        {
            AnimationCurveEvaluator value = null;
            // Unregistered types yield null, so AnimationCurve<T> for such a T has no evaluator
            // and fails on its first evaluation.
            if (curveEvaluators.TryGetValue(typeof(T), out value))
            {
                return value as AnimationCurveEvaluator<T>;
            }

            return null;
        }
    }
}
