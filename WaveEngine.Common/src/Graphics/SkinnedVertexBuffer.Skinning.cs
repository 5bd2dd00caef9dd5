using System;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Skinning of a <see cref="SkinnedVertexBuffer"/>: the vertices of the reference buffer are
    /// morphed by the weighted morph targets and moved by the joint matrices into this buffer.
    /// </summary>
    public partial class SkinnedVertexBuffer
    {
        /// <summary>
        /// Skins the vertices with the current skin quality, without morph targets.
        /// </summary>
        /// <param name="bones">The joint matrices, or null to keep the reference pose.</param>
        /// <param name="skinNormals">Whether the normals, tangents and binormals are skinned.</param>
        public unsafe void SkinVertices(Matrix[] bones, bool skinNormals)
        {
            if (bones == null || bones.Length == 0)
            {
                this.SkinVertices(null, this.skinQuality, null, null, skinNormals, skinNormals);
                return;
            }

            fixed (Matrix* bonesPtr = &bones[0])
            {
                this.SkinVertices(bonesPtr, this.skinQuality, null, null, skinNormals, skinNormals);
            }
        }

        /// <summary>
        /// Skins the vertices. The reference positions, plus the weighted deltas of the morph
        /// targets, are moved by the joints of each vertex: the sum of each joint matrix times
        /// its weight. Joints with a weight below <see cref="WeightThreshold"/> are skipped.
        /// </summary>
        /// <param name="bones">The joint matrices, or null to morph only.</param>
        /// <param name="skinQuality">The maximum number of joints per vertex.</param>
        /// <param name="morphTargetSlots">The morph targets of the mesh, or null.</param>
        /// <param name="morphWeights">The weight of each morph target, or null.</param>
        /// <param name="skinNormals">Whether the normals are skinned.</param>
        /// <param name="skinTangentSpace">Whether the tangents and binormals are skinned.</param>
        public unsafe void SkinVertices(Matrix* bones, SkinQuality skinQuality, MorphTargetSlot[] morphTargetSlots, float[] morphWeights, bool skinNormals, bool skinTangentSpace)
        {
            if (this.ReferenceVertexBuffer == null || !this.validSkin)
            {
                return;
            }

            if (morphTargetSlots != this.morphTargetSlots)
            {
                this.morphTargetSlots = morphTargetSlots;
                if (morphTargetSlots != null)
                {
                    this.CacheMorphProperties();
                }
            }

            if (skinQuality != this.skinQuality)
            {
                this.skinQuality = skinQuality;
                this.refreshWeights = true;
            }

            bool skinTangents = skinTangentSpace && this.tangentData != 0;
            bool skinBinormals = skinTangentSpace && this.binormalData != 0;
            bool skinNormalData = skinNormals && this.normalData != 0;

            bool morphed = this.MorphVertices(morphWeights, skinNormalData, skinTangents, skinBinormals);

            // With morph targets applied, the morphed vertices of this buffer are the ones skinned.
            this.refSkinPositionData = morphed ? this.positionData : this.refPositionData;
            long sourceNormalData = morphed ? this.normalData : this.refNormalData;
            long sourceTangentData = morphed ? this.tangentData : this.refTangentData;
            long sourceBinormalData = morphed ? this.binormalData : this.refBinormalData;

            if (bones == null)
            {
                if (!morphed)
                {
                    this.CopyReference(this.positionData, this.refPositionData);
                    if (skinNormalData)
                    {
                        this.CopyReference(this.normalData, this.refNormalData);
                    }

                    if (skinTangents)
                    {
                        this.CopyReference(this.tangentData, this.refTangentData);
                    }

                    if (skinBinormals)
                    {
                        this.CopyReference(this.binormalData, this.refBinormalData);
                    }
                }

                return;
            }

            if (this.refreshWeights)
            {
                this.RefreshWeights();
                this.refreshWeights = false;
            }

            int stride = this.VertexBufferFormat.Stride;
            int weightCount = WeightCount(this.blendWeightProperty.Format);
            int vertexCount = this.VertexCount;

            for (int i = 0; i < vertexCount; i++)
            {
                long vertexOffset = (long)i * stride;
                byte* indices = (byte*)(this.blendIndicesData + vertexOffset);
                float* weights = (float*)(this.blendWeightData + vertexOffset);

                // The joint matrices weighted and summed: points and directions are moved by it.
                // A vertex with no joint weight keeps its position.
                Matrix skin = default(Matrix);
                bool weighted = false;
                for (int j = 0; j < weightCount; j++)
                {
                    float weight = weights[j];
                    if (weight < WeightThreshold)
                    {
                        continue;
                    }

                    AddWeighted(ref skin, bones + indices[j], weight);
                    weighted = true;
                }

                if (!weighted)
                {
                    skin = Matrix.Identity;
                }

                Vector3* source = (Vector3*)(this.refSkinPositionData + vertexOffset);
                Vector3* target = (Vector3*)(this.positionData + vertexOffset);
                TransformPoint(source, ref skin, target);

                if (skinNormalData)
                {
                    TransformDirection((Vector3*)(sourceNormalData + vertexOffset), ref skin, (Vector3*)(this.normalData + vertexOffset));
                }

                if (skinTangents)
                {
                    TransformDirection((Vector3*)(sourceTangentData + vertexOffset), ref skin, (Vector3*)(this.tangentData + vertexOffset));
                }

                if (skinBinormals)
                {
                    TransformDirection((Vector3*)(sourceBinormalData + vertexOffset), ref skin, (Vector3*)(this.binormalData + vertexOffset));
                }
            }
        }

        /// <summary>
        /// Gets the number of weights of a blend weight element.
        /// </summary>
        /// <param name="format">The element format.</param>
        /// <returns>The number of weights.</returns>
        private static int WeightCount(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Vector2:
                    return 2;
                case VertexElementFormat.Vector3:
                    return 3;
                case VertexElementFormat.Vector4:
                    return 4;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Adds a matrix times a weight to a sum.
        /// </summary>
        /// <param name="sum">The sum.</param>
        /// <param name="matrix">The matrix.</param>
        /// <param name="weight">The weight.</param>
        private static unsafe void AddWeighted(ref Matrix sum, Matrix* matrix, float weight)
        {
            sum.M11 += matrix->M11 * weight;
            sum.M12 += matrix->M12 * weight;
            sum.M13 += matrix->M13 * weight;
            sum.M14 += matrix->M14 * weight;
            sum.M21 += matrix->M21 * weight;
            sum.M22 += matrix->M22 * weight;
            sum.M23 += matrix->M23 * weight;
            sum.M24 += matrix->M24 * weight;
            sum.M31 += matrix->M31 * weight;
            sum.M32 += matrix->M32 * weight;
            sum.M33 += matrix->M33 * weight;
            sum.M34 += matrix->M34 * weight;
            sum.M41 += matrix->M41 * weight;
            sum.M42 += matrix->M42 * weight;
            sum.M43 += matrix->M43 * weight;
            sum.M44 += matrix->M44 * weight;
        }

        /// <summary>
        /// Transforms a point by a matrix, with the point as a row vector.
        /// </summary>
        /// <param name="source">The point.</param>
        /// <param name="matrix">The matrix.</param>
        /// <param name="target">The transformed point; may be the source.</param>
        private static unsafe void TransformPoint(Vector3* source, ref Matrix matrix, Vector3* target)
        {
            float x = source->X;
            float y = source->Y;
            float z = source->Z;
            target->X = (x * matrix.M11) + (y * matrix.M21) + (z * matrix.M31) + matrix.M41;
            target->Y = (x * matrix.M12) + (y * matrix.M22) + (z * matrix.M32) + matrix.M42;
            target->Z = (x * matrix.M13) + (y * matrix.M23) + (z * matrix.M33) + matrix.M43;
        }

        /// <summary>
        /// Transforms a direction by a matrix, without translation, and normalizes it.
        /// </summary>
        /// <param name="source">The direction.</param>
        /// <param name="matrix">The matrix.</param>
        /// <param name="target">The transformed direction; may be the source.</param>
        private static unsafe void TransformDirection(Vector3* source, ref Matrix matrix, Vector3* target)
        {
            float x = source->X;
            float y = source->Y;
            float z = source->Z;
            float tx = (x * matrix.M11) + (y * matrix.M21) + (z * matrix.M31);
            float ty = (x * matrix.M12) + (y * matrix.M22) + (z * matrix.M32);
            float tz = (x * matrix.M13) + (y * matrix.M23) + (z * matrix.M33);
            float length = (float)global::System.Math.Sqrt((tx * tx) + (ty * ty) + (tz * tz));
            if (length > WeightThreshold)
            {
                tx /= length;
                ty /= length;
                tz /= length;
            }

            target->X = tx;
            target->Y = ty;
            target->Z = tz;
        }

        /// <summary>
        /// Copies a Vector3 element of every vertex from the reference buffer to this one.
        /// </summary>
        /// <param name="target">The element in this buffer.</param>
        /// <param name="source">The element in the reference buffer.</param>
        private unsafe void CopyReference(long target, long source)
        {
            int stride = this.VertexBufferFormat.Stride;
            for (int i = 0; i < this.VertexCount; i++)
            {
                long offset = (long)i * stride;
                *(Vector3*)(target + offset) = *(Vector3*)(source + offset);
            }
        }

        /// <summary>
        /// Writes into this buffer the reference positions, and the normals, tangents and
        /// binormals asked for, plus the deltas of the morph targets times their weights. A
        /// target with a sparse index buffer holds deltas only for the vertices it indexes.
        /// </summary>
        /// <param name="morphWeights">The weight of each morph target.</param>
        /// <param name="normals">Whether the normals are morphed.</param>
        /// <param name="tangents">Whether the tangents are morphed.</param>
        /// <param name="binormals">Whether the binormals are morphed.</param>
        /// <returns>True if the vertices were morphed.</returns>
        private unsafe bool MorphVertices(float[] morphWeights, bool normals, bool tangents, bool binormals)
        {
            if (morphWeights == null || this.morphTargetSlots == null || this.morphTargetSlots.Length == 0)
            {
                return false;
            }

            this.CopyReference(this.positionData, this.refPositionData);
            if (normals)
            {
                this.CopyReference(this.normalData, this.refNormalData);
            }

            if (tangents)
            {
                this.CopyReference(this.tangentData, this.refTangentData);
            }

            if (binormals)
            {
                this.CopyReference(this.binormalData, this.refBinormalData);
            }

            int stride = this.VertexBufferFormat.Stride;
            int targetCount = global::System.Math.Min(morphWeights.Length, this.morphTargetSlots.Length);
            for (int t = 0; t < targetCount; t++)
            {
                float weight = morphWeights[t];
                if (global::System.Math.Abs(weight) < WeightThreshold)
                {
                    continue;
                }

                MorphTargetSlot slot = this.morphTargetSlots[t];
                ushort[] sparseIndices = slot.SparseIndexBuffer != null ? slot.SparseIndexBuffer.Data : null;
                int count = sparseIndices != null ? sparseIndices.Length : slot.VertexBuffer.VertexCount;
                int morphStride = this.morphStrides[t];

                for (int k = 0; k < count; k++)
                {
                    long vertexOffset = (long)(sparseIndices != null ? sparseIndices[k] : k) * stride;
                    long morphOffset = (long)k * morphStride;

                    AddDelta(this.positionData + vertexOffset, this.morphPositionData[t] + morphOffset, weight);

                    if (normals && this.morphNormalData[t] != 0)
                    {
                        AddDelta(this.normalData + vertexOffset, this.morphNormalData[t] + morphOffset, weight);
                    }

                    if (tangents && this.morphTangentData[t] != 0)
                    {
                        AddDelta(this.tangentData + vertexOffset, this.morphTangentData[t] + morphOffset, weight);
                    }

                    if (binormals && this.morphBinormalData[t] != 0)
                    {
                        AddDelta(this.binormalData + vertexOffset, this.morphBinormalData[t] + morphOffset, weight);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a delta times a weight to a Vector3.
        /// </summary>
        /// <param name="target">The Vector3.</param>
        /// <param name="delta">The delta.</param>
        /// <param name="weight">The weight.</param>
        private static unsafe void AddDelta(long target, long delta, float weight)
        {
            Vector3* value = (Vector3*)target;
            Vector3* add = (Vector3*)delta;
            value->X += add->X * weight;
            value->Y += add->Y * weight;
            value->Z += add->Z * weight;
        }

        /// <summary>
        /// Writes into this buffer the reference weights of each vertex, keeping only the largest
        /// ones that the skin quality allows and scaling them to add up to 1.
        /// </summary>
        private unsafe void RefreshWeights()
        {
            int stride = this.VertexBufferFormat.Stride;
            int weightCount = WeightCount(this.blendWeightProperty.Format);
            int kept = global::System.Math.Min(weightCount, (int)this.skinQuality);
            float* sorted = stackalloc float[weightCount];

            for (int i = 0; i < this.VertexCount; i++)
            {
                long vertexOffset = (long)i * stride;
                float* source = (float*)(this.refBlendWeightData + vertexOffset);
                float* target = (float*)(this.blendWeightData + vertexOffset);

                // The smallest weight that is kept: the kept-th largest.
                for (int j = 0; j < weightCount; j++)
                {
                    sorted[j] = source[j];
                }

                for (int j = 1; j < weightCount; j++)
                {
                    float value = sorted[j];
                    int k = j - 1;
                    while (k >= 0 && sorted[k] < value)
                    {
                        sorted[k + 1] = sorted[k];
                        k--;
                    }

                    sorted[k + 1] = value;
                }

                float minimum = sorted[kept - 1];
                int remaining = kept;
                float sum = 0;
                for (int j = 0; j < weightCount; j++)
                {
                    float weight = source[j];
                    if (remaining > 0 && weight >= minimum)
                    {
                        remaining--;
                        target[j] = weight;
                        sum += weight;
                    }
                    else
                    {
                        target[j] = 0;
                    }
                }

                if (sum > WeightThreshold)
                {
                    for (int j = 0; j < weightCount; j++)
                    {
                        target[j] /= sum;
                    }
                }
            }
        }
    }
}
