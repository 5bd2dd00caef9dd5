/*
 * Identifies a shader by stage, entry point and bytecode. Equality compares the bytecode array by
 * reference, while GetHashCode hashes the array's contents and caches that part of the result.
 */
using System;

#pragma warning disable 1591

namespace WaveEngine.Common.Graphics
{
    public struct ShaderDescription : IEquatable<ShaderDescription>
    {
        public readonly ShaderStages Stage;
        public readonly string EntryPoint;
        public readonly byte[] ShaderBytes;
        /// <summary>
        /// Zero means the bytecode hash has not been computed yet. The cache lives in whichever
        /// copy of the struct computed it, so copies made earlier start again from zero.
        /// </summary>
        private int shaderArrayHashCode;

        public ShaderDescription(
            ShaderStages stage,
            string entryPoint,
            byte[] shaderBytes)
        {
            this.Stage = stage;
            this.EntryPoint = entryPoint;
            this.ShaderBytes = shaderBytes;
            this.shaderArrayHashCode = 0;
        }

        public bool Equals(ShaderDescription other)
        {
            // ShaderBytes is compared by reference: identical bytes held in two separate arrays
            // make the descriptions unequal, even though their hash codes match.
            return this.EntryPoint == other.EntryPoint
                && this.ShaderBytes == other.ShaderBytes
                && this.Stage == other.Stage;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is ShaderDescription && this.Equals((ShaderDescription)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null EntryPoint throws here, and a null ShaderBytes throws in the loop below.
                var hashCode = this.EntryPoint.GetHashCode();
                // Example for bytes {1, 2}: 17*397 ^ 1 = 6748, then 6748*397 ^ 2 = 2678958. If the
                // result ever came out as 0, it would be recomputed on every call.
                if (this.shaderArrayHashCode == 0)
                {
                    this.shaderArrayHashCode = 17;
                    for (var i = 0; i < this.ShaderBytes.Length; i++)
                    {
                        this.shaderArrayHashCode = (this.shaderArrayHashCode * 397) ^ this.ShaderBytes[i];
                    }
                }

                hashCode = (hashCode * 397) ^ this.shaderArrayHashCode;
                hashCode = (hashCode * 397) ^ (int)this.Stage;

                return hashCode;
            }
        }

        public static bool operator ==(ShaderDescription value1, ShaderDescription value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(ShaderDescription value1, ShaderDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
