using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Curves
{
    /// <summary>
    /// Describes a <typeparam name="T">value of the curve</typeparam> Curve.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <typeparam name="K">The keyframe type.</typeparam>
    public abstract class Curve<T, K>
        where K : CurveKeyframe<T>
    {
        /// <summary>
        /// Kept sorted by ascending Lerp by AddKey. Edits made through Keyframes are not sorted and
        /// do not mark the cache dirty.
        /// </summary>
        [DataMember]
        private List<K> keyframes;
        private T[] cachedValues;
        private bool cacheDirty;
        private bool isCached;
        private int cacheSize;
        private float minLerp;
        private float maxLerp;
        private float rangeLerp;

        /// <summary>
        /// Initializes a new instance of the <see cref="Curve{T, K}" /> class.
        /// </summary>
        public Curve()
        {
            this.isCached = true;
            this.cacheSize = 256;
            this.keyframes = new List<K>();
        }

        /// <summary>
        /// Gets the <typeparam name="K">keyframe type</typeparam> collection.
        /// </summary>
        public List<K> Keyframes
        {
            get
            {
                return this.keyframes;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has values.
        /// </summary>
        public bool HasValues
        {
            get
            {
                return this.keyframes.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if values must be cached.
        /// </summary>
        public bool IsCached
        {
            get
            {
                return this.isCached;
            }

            set
            {
                // Marking the cache dirty means turning caching back on rebuilds from the current
                // keyframes.
                this.isCached = value;
                this.cacheDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the cache size.
        /// </summary>
        public int CacheSize
        {
            get
            {
                return this.cacheSize;
            }

            set
            {
                this.cacheSize = value;
                // Negative sizes are stored as 0.
                if (value < 0)
                {
                    this.cacheSize = 0;
                }

                this.cacheDirty = true;
            }
        }

        /// <summary>
        /// Adds a <typeparam name="K">keyframe</typeparam> to a curve.
        /// </summary>
        /// <param name="lerp">The keyframe position.</param>
        /// <param name="value">The value.</param>
        public void AddKey(float lerp, T value)
        {
            // Inserts after every key whose Lerp is equal or lower, so keys at the same position
            // keep their insertion order. For keys 0, 0.5, 1, adding 0.5 gives index 2.
            int insertIndex = 0;
            foreach (K keyframe in this.keyframes)
            {
                if (keyframe.Lerp > lerp)
                {
                    break;
                }

                insertIndex++;
            }

            this.keyframes.Insert(insertIndex, this.CreateKey(lerp, value));
            this.cacheDirty = true;
        }

        /// <summary>
        /// Removes a <typeparam name="K">keyframe</typeparam> from a curve.
        /// </summary>
        /// <param name="key">Keyframe to remove.</param>
        public void RemoveKey(K key)
        {
            this.keyframes.Remove(key);
            this.cacheDirty = true;
        }

        /// <summary>
        /// Gets a value from a time position.
        /// </summary>
        /// <param name="lerp">The lerp/position value.</param>
        /// <returns>Value of the curve.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetValue(float lerp)
        {
            if (this.isCached)
            {
                if (this.cacheDirty || this.cachedValues == null)
                {
                    // Rebuilding reads keyframes[0], so the curve needs at least one keyframe.
                    this.RefreshCache();
                    this.cacheDirty = false;
                }

                // Maps lerp onto the cached range. A zero range (one key, or all keys at one
                // position) always reads entry 0. For example, with range 0..2, lerp 1 and 256
                // entries: amount 0.5, index (int)(0.5 * 255) = 127.
                float amount = this.rangeLerp > 0 ? (lerp - this.minLerp) / (this.maxLerp - this.minLerp) : 0;
                amount = MathHelper.Clamp(amount, 0, 1);
                // The cast truncates, so the sample at or just below the position is returned,
                // with no interpolation between entries.
                return this.cachedValues[(int)(amount * (this.cacheSize - 1))];
            }
            else
            {
                return GetCurveValue(lerp);
            }
        }

        /// <summary>
        /// Clamps to the first value before the first key and to the last value at or past the last
        /// key. An exact key match returns that key's value. Anything else is interpolated linearly
        /// between its neighbours.
        /// </summary>
        private T GetCurveValue(float lerp)
        {
            // Find the position in the curve.
            int currentKeyIndex = 0;
            int lastKeyIndex = this.keyframes.Count;
            foreach (K keyframe in this.keyframes)
            {
                if (keyframe.Lerp > lerp)
                {
                    if (currentKeyIndex != 0)
                    {
                        break;
                    }
                    else
                    {
                        return keyframe.Value;
                    }
                }

                // Reaching the last key without passing lerp means lerp is at or beyond the end,
                // so the last value is returned.
                if (keyframe.Lerp == lerp || currentKeyIndex == lastKeyIndex - 1)
                {
                    return keyframe.Value;
                }

                currentKeyIndex++;
            }

            // Calculates the value along the curve.
            var previousKeyframe = this.keyframes[currentKeyIndex - 1];
            var nextKeyframe = this.keyframes[currentKeyIndex];
            float distance = nextKeyframe.Lerp - previousKeyframe.Lerp;
            float amount = (lerp - previousKeyframe.Lerp) / distance;
            return this.Lerp(previousKeyframe.Value, nextKeyframe.Value, amount);
        }

        private void RefreshCache()
        {
            this.cachedValues = new T[this.cacheSize];
            this.minLerp = this.keyframes[0].Lerp;
            this.maxLerp = this.keyframes[this.keyframes.Count - 1].Lerp;
            this.rangeLerp = this.maxLerp - this.minLerp;

            for (var i = 0; i < this.cacheSize; i++)
            {
                // Samples cover minLerp to maxLerp inclusive. With 256 entries over [0, 1], the
                // step is 1/255.
                float lerp = MathHelper.Lerp(minLerp, maxLerp, (float)i / (this.cacheSize - 1));
                this.cachedValues[i] = this.GetCurveValue(lerp);
            }
        }

        /// <summary>
        /// Performs the lerp between two values.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <param name="amount">The amount.</param>
        /// <returns>The value lerped.</returns>
        protected abstract T Lerp(T value1, T value2, float amount);



        /// <summary>
        /// Create a keyframe.
        /// </summary>
        /// <param name="lerp">The lerp (key position).</param>
        /// <param name="value">The value.</param>
        /// <returns>The created keyframe.</returns>
        protected abstract K CreateKey(float lerp, T value);
    }
}
