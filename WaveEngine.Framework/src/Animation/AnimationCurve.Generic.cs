using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// A curve of T values.
    /// </summary>
    /// <typeparam name="T">The value type to animate.</typeparam>
    public class AnimationCurve<T> : AnimationCurve
    {
        #region Private Fields
        /// <summary>
        /// The default value
        /// </summary>
        protected T defaultValue;

        /// <summary>
        /// The T evaluator
        /// </summary>
        private AnimationCurveEvaluator<T> evaluator;

        /// <summary>
        /// Current keyframe count.
        /// </summary>
        public int KeyCount;

        /// <summary>
        /// Array of keyframes contained in this AnimationCurve.
        /// </summary>
        public AnimationKeyframe<T>[] Keyframes;
        #endregion

        #region Variables   
        /// <summary>
        /// Gets or sets the default value of the animation curve.
        /// </summary>
        /// <value>The default value.</value>
        public override object DefaultValue
        {
            get
            {
                return this.defaultValue;
            }

            set
            {
                this.defaultValue = (T)value;
            }
        }

        /// <summary>
        /// Gets the evaluator for the T value.
        /// </summary>
        /// <value>The evaluator.</value>
        public override AnimationCurveEvaluator Evaluator
        {
            get { return this.evaluator; }
        }

        /// <summary>
        /// Gets the type of the evaluated.
        /// </summary>
        /// <value>The type of the evaluated.</value>
        public override Type EvaluatedType
        {
            get { return typeof(T); }
        }
        #endregion

        #region Public Constructors, Destructors, Operators
        /// <summary>
        /// AnimationCurve befault constructor
        /// </summary>
        public AnimationCurve()
        {
            this.evaluator = AnimationCurveEvaluatorFactory.GetEvaluator<T>();
            this.defaultValue = default(T);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the keys at <paramref name="time" />
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="aKeyID">A key identifier.</param>
        /// <param name="bKeyID">The b key identifier.</param>
        /// <returns>
        /// A float[0-1] normalized value. (Usualy is the amount of the lerp.)
        /// </returns>
        public override float GetKeysAtTime(float time, out int aKeyID, out int bKeyID)
        {
            // Without keyframes both indices stay 0 and the result is 0.
            aKeyID = 0;
            bKeyID = 0;

            if (this.Keyframes.Length > 0)
            {
                // Binary Seek                
                int l = 0, r = this.Keyframes.Length - 1;
                while (l <= r)
                {
                    // Written this way so that l + r cannot overflow. Keyframes must be sorted by
                    // ascending Time.
                    int m = l + ((r - l) >> 1);
                    float time2 = this.Keyframes[m].Time;
                    if (time2 == time)
                    {
                        aKeyID = m;
                        // The modulo wraps the last key to key 0, so the curve is treated as
                        // looping.
                        bKeyID = (aKeyID + 1) % this.KeyCount;
                        // An exact match returns amount 0, so the value is exactly key m.
                        return 0f;
                    }
                    else if (time2 < time)
                    {
                        l = m + 1;
                    }
                    else
                    {
                        r = m - 1;
                    }
                }

                // Set bouds
                aKeyID = r;
                // KeyCount, not Keyframes.Length, sets the wrap point; with one key both indices
                // are 0 and amount is 0.
                bKeyID = (aKeyID + 1) % this.KeyCount;

                if (aKeyID != bKeyID)
                {
                    float ta = this.Keyframes[aKeyID].Time;
                    float tb = this.Keyframes[bKeyID].Time;

                    // Normalize if a is greater than b
                    if (aKeyID > bKeyID)
                    {
                        // A wrap from the last key to the first is measured across Duration: keys
                        // at 0 and 0.8 s, Duration 1 s, time 0.9 gives (0.9 - 0.8) / (1.0 - 0.8) =
                        // 0.5.
                        tb += this.Duration;
                    }

                    // Normalized amount
                    float amount = (float)((time - ta) / (tb - ta));
                    return amount;
                }
            }

            return 0f;
        }

        /// <summary>
        /// Gets the value at the specified time.
        /// </summary>
        /// <param name="aKeyID">A key ID</param>
        /// <param name="bKeyID">The b key ID.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="result">The result.</param>
        public void GetValue(int aKeyID, int bKeyID, float amount, ref T result)
        {
            // This path skips the key search, so the caller is responsible for both indices being
            // in range.
            this.evaluator.Lerp(ref this.Keyframes[aKeyID].Value, ref this.Keyframes[bKeyID].Value, amount, ref result);
        }

        /// <summary>
        /// Gets the value at <paramref name="time" />
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="result">The result.</param>
        public override void GetValue(float time, ref object result)
        {
            // A null result starts from default(T); for float[] that is null, and the evaluator
            // allocates the array.
            T tmp = (T)(result == null ? default(T) : result);
            this.GetValue(time, ref tmp);
            // The value is boxed again so that value-type results reach the caller.
            result = tmp;
        }

        /// <summary>
        /// Gets the value at <paramref name="time"/>
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="result">The result.</param>
        public void GetValue(float time, ref T result)
        {
            int aKeyID, bKeyID;
            float amount = this.GetKeysAtTime(time, out aKeyID, out bKeyID);
            // Keyframes must not be empty, because index 0 is read even when no keys exist.
            this.evaluator.Lerp(ref this.Keyframes[aKeyID].Value, ref this.Keyframes[bKeyID].Value, amount, ref result);
        }

        /// <summary>
        /// Timeline ajust for motion blending.
        /// </summary>
        /// <param name="startTime">New start time in seconds.</param>
        /// <param name="endTime">New end time in seconds.</param>
        /// <returns>
        /// A new Animation curve cut.
        /// </returns>
        public override AnimationCurve SubChannel(float startTime, float endTime)
        {
            if (startTime < 0)
            {
                // Only the start is clamped; endTime is used as given, so Duration may be negative
                // if endTime is before startTime.
                startTime = 0;
            }

            AnimationCurve<T> newAnimationCurve = new AnimationCurve<T>();
            newAnimationCurve.Duration = endTime - startTime;
            newAnimationCurve.defaultValue = this.defaultValue;

            if (this.KeyCount <= 0)
            {
                newAnimationCurve.KeyCount = 0;
                newAnimationCurve.Keyframes = new AnimationKeyframe<T>[0];
            }
            else if (this.KeyCount == 1)
            {
                // Only one
                newAnimationCurve.KeyCount = 1;
                // The single key is copied by value, so setting its time to 0 leaves the source
                // curve unchanged.
                newAnimationCurve.Keyframes = new AnimationKeyframe<T>[] { this.Keyframes[0] };
                newAnimationCurve.Keyframes[0].Time = 0;
            }
            else
            {
                // Two or more
                List<AnimationKeyframe<T>> keyframes = this.Keyframes.Where(k => startTime <= k.Time && endTime >= k.Time).ToList();

                // First key
                if (keyframes.Count > 0 && Math.Abs(keyframes[0].Time - startTime) < TimeKeySnap)
                {
                    // A key within TimeKeySnap of the start is snapped to time 0 instead of adding
                    // a near-duplicate key.
                    keyframes[0] = new AnimationKeyframe<T>() { Time = 0, Value = keyframes[0].Value };
                }
                else
                {
                    // Add first key
                    AnimationKeyframe<T> startKeyFrame = new AnimationKeyframe<T>() { Time = 0 };
                    // With no key at the start, one is sampled from this curve so the cut begins
                    // at the right value.
                    this.GetValue(startTime, ref startKeyFrame.Value);
                    keyframes.Insert(0, startKeyFrame);
                }

                // Last key
                if (keyframes.Count > 0 && Math.Abs(keyframes.Last().Time - endTime) < TimeKeySnap)
                {
                    // Keyframes are structs, so the copy must be written back into the list.
                    AnimationKeyframe<T> last = keyframes.Last();
                    // The snapped last key is placed exactly at the new Duration.
                    last.Time = endTime - startTime;
                    keyframes[keyframes.Count - 1] = last;
                }
                else
                {
                    // Add last key
                    AnimationKeyframe<T> endKeyFrame = new AnimationKeyframe<T>() { Time = endTime - startTime };
                    // The sampled end key keeps the cut ending at the curve's value at endTime.
                    this.GetValue(endTime, ref endKeyFrame.Value);
                    keyframes.Add(endKeyFrame);
                }

                // The first and last keys already have their new times, so only the inner keys are
                // shifted by startTime.
                for (int i = 1; i < keyframes.Count - 1; i++)
                {
                    AnimationKeyframe<T> keyFrame = keyframes[i];
                    keyFrame.Time -= startTime;
                    keyframes[i] = keyFrame;
                }

                newAnimationCurve.KeyCount = keyframes.Count;
                newAnimationCurve.Keyframes = keyframes.ToArray();
            }

            return newAnimationCurve;
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>
        /// A new clone.
        /// </returns>
        public override AnimationCurve Clone()
        {
            // Duration and the default value are copied along with the keys.
            AnimationCurve<T> clone = new AnimationCurve<T>();
            clone.Duration = this.Duration;
            clone.defaultValue = this.defaultValue;
            clone.KeyCount = this.KeyCount;
            clone.Keyframes = new AnimationKeyframe<T>[this.KeyCount];
            // Copying the struct array duplicates the keys, but a reference-type T such as float[]
            // still shares its arrays with the source.
            Array.Copy(this.Keyframes, clone.Keyframes, this.KeyCount);

            return clone;
        }

        /// <summary>
        /// Adds the specified reference value.
        /// </summary>
        /// <param name="refValue">The reference value.</param>
        public override void AddValue(ref object refValue)
        {
            T value = (T)refValue;
            for (int i = 0; i < this.KeyCount; i++)
            {
                // The result aliases the input, which every evaluator accepts; for Quaternion this
                // composes rotations rather than adding components.
                this.evaluator.Add(ref this.Keyframes[i].Value, ref value, ref this.Keyframes[i].Value);
            }
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // The field order (Duration, default value, count, then time and value per key) must
            // match Read exactly.
            writer.Write(this.Duration);
            this.evaluator.WriteValue(ref this.defaultValue, writer);
            writer.Write(this.KeyCount);
            for (int i = 0; i < this.KeyCount; i++)
            {
                writer.Write(this.Keyframes[i].Time);
                this.evaluator.WriteValue(ref this.Keyframes[i].Value, writer);
            }
        }

        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>Generic animation curve</returns>
        public static AnimationCurve<T> Read(BinaryReader reader)
        {
            AnimationCurve<T> animationCurve = new AnimationCurve<T>();
            animationCurve.Duration = reader.ReadSingle();
            animationCurve.evaluator.ReadValue(reader, out animationCurve.defaultValue);
            animationCurve.KeyCount = reader.ReadInt32();
            // Reading the count first sizes the array; a negative count throws.
            animationCurve.Keyframes = new AnimationKeyframe<T>[animationCurve.KeyCount];
            for (int i = 0; i < animationCurve.KeyCount; i++)
            {
                animationCurve.Keyframes[i].Time = reader.ReadSingle();
                animationCurve.evaluator.ReadValue(reader, out animationCurve.Keyframes[i].Value);
            }

            return animationCurve;
        }

        /// <summary>
        /// Testings the framerate.
        /// </summary>
        /// <param name="framerate">The framerate.</param>
        /// <returns>
        /// The error.
        /// </returns>
        public override float TestFramerate(float framerate)
        {
            float error = 0;
            float dtime = 1f / framerate;
            for (int i = 0; i < this.KeyCount; i++)
            {
                // For a framerate of 30 a key at 0.51 s lands on frame 15.3, so it adds 0.3 to the
                // error.
                float t = this.Keyframes[i].Time / dtime;
                float e = (float)Math.Abs(t - Math.Round(t));
                error += e;
            }

            // This is the mean distance from a whole frame; with KeyCount 0 it is 0/0, which gives
            // NaN.
            return error / this.KeyCount;
        }
        #endregion
    }
}
