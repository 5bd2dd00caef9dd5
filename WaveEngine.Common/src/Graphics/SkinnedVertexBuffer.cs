/*
 * Caches raw memory addresses of the skinning-related elements of a dynamic vertex buffer and of
 * the buffer it was built from. The reference constructor fills this buffer from the reference
 * buffer, then records, for each element usage, where that element sits in the first vertex of
 * both buffers. Source values can then be read from the reference and written into this buffer.
 * Position, blend indices and blend weights are required for a valid skin; normal, binormal and
 * tangent are optional. Morph target buffers get parallel per-slot arrays of strides and element
 * addresses.
 */
using System;
using System.Runtime.InteropServices;
using WaveEngine.Common.Graphics.VertexFormats;
using WaveEngine.Common.Math;
using WaveEngine.Common.Shared.Graphics;

namespace WaveEngine.Common.Graphics
{
    /// <summary>
    /// Skinned vertex buffer
    /// </summary>
    public partial class SkinnedVertexBuffer : DynamicVertexBuffer
    {
        /// <summary>
        /// Element descriptions found by usage in this buffer's format; their offsets are added to
        /// the data addresses below.
        /// </summary>
        private VertexElementProperties positionProperty;
        private VertexElementProperties normalProperty;
        private VertexElementProperties binormalProperty;
        private VertexElementProperties tangentProperty;
        private VertexElementProperties blendIndicesProperty;
        private VertexElementProperties blendWeightProperty;

        /// <summary>
        /// Each address is stored as a long: the buffer's Data pointer plus the element offset. The
        /// ref fields point into ReferenceVertexBuffer, the others into this buffer.
        /// </summary>
        private long positionData;
        private long refPositionData;
        /// <summary>
        /// Starts equal to refPositionData.
        /// </summary>
        private long refSkinPositionData;

        private long normalData;
        private long refNormalData;

        private long binormalData;
        private long refBinormalData;

        private long tangentData;
        private long refTangentData;

        /// <summary>
        /// Blend indices have only an address in this buffer, with no reference counterpart.
        /// </summary>
        private long blendIndicesData;

        private long blendWeightData;
        private long refBlendWeightData;

        //Morph data
        private int[] morphStrides;
        /// <summary>
        /// Per morph slot, indexed like morphTargetSlots: the address of each element in the slot's
        /// first vertex, with that slot's stride in morphStrides.
        /// </summary>
        private long[] morphPositionData;
        private long[] morphNormalData;
        private long[] morphTangentData;
        private long[] morphBinormalData;

        /// <summary>
        /// Per-slot offsets, all reset to zero whenever the morph properties are cached.
        /// </summary>
        private long[] morphPositionOffsets;
        private long[] morphNormalOffsets;
        private long[] morphBinormalOffsets;
        private long[] morphTangentOffsets;

        private MorphTargetSlot[] morphTargetSlots;

        /// <summary>
        /// Defaults to four joints until changed.
        /// </summary>
        private SkinQuality skinQuality = SkinQuality._4Joints;
        private const float WeightThreshold = 0.000000119209289f;

        /// <summary>
        /// refreshWeights starts true. CacheVertexProperties clears validSkin when a required
        /// element is missing.
        /// </summary>
        private bool refreshWeights = true;
        private bool validSkin = true;

        /// <summary>
        /// Gets the reference vertex buffer.
        /// </summary>
        /// <value>The reference vertex buffer.</value>
        public SkinnedVertexBuffer ReferenceVertexBuffer { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinnedVertexBuffer" /> class.
        /// </summary>
        /// <param name="vertexFormat">The vertex format.</param>
        public SkinnedVertexBuffer(VertexBufferFormat vertexFormat)
            : base(vertexFormat)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinnedVertexBuffer" /> class.
        /// </summary>
        /// <param name="referenceVertexBuffer">The reference vertex buffer.</param>
        public SkinnedVertexBuffer(SkinnedVertexBuffer referenceVertexBuffer)
            : base(referenceVertexBuffer.VertexBufferFormat)
        {
            if (referenceVertexBuffer == null)
            {
                throw new ArgumentNullException("referenceVertexBuffer");
            }

            // The reference must be stored before CacheVertexProperties runs, because that method
            // reads the reference's Data address.
            this.ReferenceVertexBuffer = referenceVertexBuffer;

            // Fills this buffer from the reference with an identity transform. The addresses
            // cached next are taken from the data present after this call; being raw numbers, they
            // do not follow the data if it later moves.
            this.AppendBuffer(this.ReferenceVertexBuffer, Matrix.Identity, -1);

            this.CacheVertexProperties();
        }

        /// <summary>
        /// Size in bytes of one Matrix as marshaled to unmanaged memory.
        /// </summary>
        private static readonly int MatrixStride = Marshal.SizeOf(typeof(Matrix));

        /// <summary>
        /// Requires morphTargetSlots to be set. Array.Resize creates each array on the first call
        /// and keeps existing entries on later calls, so every array ends with exactly one entry
        /// per slot.
        /// </summary>
        private void CacheMorphProperties()
        {
            Array.Resize(ref morphStrides, this.morphTargetSlots.Length);
            Array.Resize(ref morphPositionData, this.morphTargetSlots.Length);
            Array.Resize(ref morphNormalData, this.morphTargetSlots.Length);
            Array.Resize(ref morphTangentData, this.morphTargetSlots.Length);
            Array.Resize(ref morphBinormalData, this.morphTargetSlots.Length);

            Array.Resize(ref morphPositionOffsets, this.morphTargetSlots.Length);
            Array.Resize(ref morphNormalOffsets, this.morphTargetSlots.Length);
            Array.Resize(ref morphTangentOffsets, this.morphTargetSlots.Length);
            Array.Resize(ref morphBinormalOffsets, this.morphTargetSlots.Length);

            for (int i = 0; i < this.morphTargetSlots.Length; i++)
            {
                VertexBuffer morphTargetVertices = this.morphTargetSlots[i].VertexBuffer;

                this.morphStrides[i] = morphTargetVertices.VertexBufferFormat.Stride;

                VertexElementProperties elementProperty;

                // The position address is always recorded. Normal, tangent and binormal addresses
                // are recorded only when the slot's format has them; otherwise that entry is left
                // as it was.
                morphTargetVertices.GetVertexElementByUsage(VertexElementUsage.Position, out elementProperty);
                // Example: slot data at address A, with position at offset 0 and normal at offset
                // 12, gives A and A + 12.
                morphPositionData[i] = ((long)morphTargetVertices.Data) + elementProperty.Offset;

                if (morphTargetVertices.GetVertexElementByUsage(VertexElementUsage.Normal, out elementProperty))
                {
                    morphNormalData[i] = ((long)morphTargetVertices.Data) + elementProperty.Offset;
                }

                if (morphTargetVertices.GetVertexElementByUsage(VertexElementUsage.Tangent, out elementProperty))
                {
                    morphTangentData[i] = ((long)morphTargetVertices.Data) + elementProperty.Offset;
                }

                if (morphTargetVertices.GetVertexElementByUsage(VertexElementUsage.Binormal, out elementProperty))
                {
                    morphBinormalData[i] = ((long)morphTargetVertices.Data) + elementProperty.Offset;
                }

                morphPositionOffsets[i] = 0;
                morphNormalOffsets[i] = 0;
                morphTangentOffsets[i] = 0;
                morphBinormalOffsets[i] = 0;
            }
        }

        /// <summary>
        /// Resets validSkin, then looks up each usage. A missing position, blend-indices or
        /// blend-weight element clears validSkin, while a missing normal, binormal or tangent
        /// element leaves its addresses unchanged. Reads ReferenceVertexBuffer.Data, so a reference
        /// buffer must be set.
        /// </summary>
        private void CacheVertexProperties()
        {
            this.validSkin = true;

            int index = this.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.Position);
            if (index >= 0)
            {
                this.positionProperty = this.VertexBufferFormat.VertexElements[index];
                // Example: data at address D with position at offset 0 gives D, the position of
                // the first vertex; a normal at offset 12 gives D + 12.
                this.positionData = ((long)this.Data) + this.positionProperty.Offset;
                this.refPositionData = ((long)this.ReferenceVertexBuffer.Data) + this.positionProperty.Offset;
                this.refSkinPositionData = this.refPositionData;
            }
            else
            {
                this.validSkin = false;
            }

            index = this.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.Normal);
            if (index >= 0)
            {
                this.normalProperty = this.VertexBufferFormat.VertexElements[index];
                this.normalData = ((long)this.Data) + this.normalProperty.Offset;
                this.refNormalData = ((long)this.ReferenceVertexBuffer.Data) + this.normalProperty.Offset;
            }

            index = this.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.Binormal);
            if (index >= 0)
            {
                this.binormalProperty = this.VertexBufferFormat.VertexElements[index];
                this.binormalData = ((long)this.Data) + this.binormalProperty.Offset;
                this.refBinormalData = ((long)this.ReferenceVertexBuffer.Data) + this.binormalProperty.Offset;
            }

            index = this.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.Tangent);
            if (index >= 0)
            {
                this.tangentProperty = this.VertexBufferFormat.VertexElements[index];
                this.tangentData = ((long)this.Data) + this.tangentProperty.Offset;
                this.refTangentData = ((long)this.ReferenceVertexBuffer.Data) + this.tangentProperty.Offset;
            }

            index = this.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.BlendIndices);
            if (index >= 0)
            {
                this.blendIndicesProperty = this.VertexBufferFormat.VertexElements[index];
                this.blendIndicesData = ((long)this.Data) + this.blendIndicesProperty.Offset;
            }
            else
            {
                this.validSkin = false;
            }

            index = this.VertexBufferFormat.FindVertexElementIndexByUsage(VertexElementUsage.BlendWeight);
            if (index >= 0)
            {
                this.blendWeightProperty = this.VertexBufferFormat.VertexElements[index];
                this.blendWeightData = ((long)this.Data) + this.blendWeightProperty.Offset;
                this.refBlendWeightData = ((long)this.ReferenceVertexBuffer.Data) + this.blendWeightProperty.Offset;
            }
            else
            {
                this.validSkin = false;
            }
        }
    }
}
