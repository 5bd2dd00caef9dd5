using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Windows;

namespace WaveEngine.Adapter.Graphics
{
    /// <summary>
    /// Represents a graphics device.
    /// </summary>
    public sealed class GraphicsDevice 
    {
        /// <summary>
        /// The main form.
        /// </summary>
        public RenderForm Form;

        /// <summary>
        /// The Direct3D device.
        /// </summary>
        public Device DeviceDirect3D;

        /// <summary>
        /// The Direct3D context.
        /// </summary>
        public DeviceContext ContextDirect3D;

        /// <summary>
        /// The render target view
        /// </summary>
        public RenderTargetView RenderTargetView;

        /// <summary>
        /// The depth stencil view.
        /// </summary>
        public DepthStencilView DepthStencilView;

        /// <summary>
        /// The back buffer.
        /// </summary>
        public RenderTargetView BackBuffer;

        /// <summary>
        /// The swap chain.
        /// </summary>
        public SharpDX.DXGI.SwapChain SwapChain;

        /// <summary>
        /// The width.
        /// </summary>
        public int Width;

        /// <summary>
        /// The height.
        /// </summary>
        public int Height;

        /// <summary>
        /// Returns the native Direct3D device.
        /// </summary>
        public IntPtr NativeDevice
        {
            get
            {
                // The raw COM pointer of DeviceDirect3D, valid only while that SharpDX object is
                // alive and not disposed.
                return this.DeviceDirect3D.NativePointer;
            }
        }

        /// <summary>
        /// Returns the native Direct3D context.
        /// </summary>
        public IntPtr NativeContext
        {
            get
            {
                // Read through DeviceDirect3D.ImmediateContext, not ContextDirect3D, so only
                // DeviceDirect3D has to be set.
                return this.DeviceDirect3D.ImmediateContext.NativePointer;
            }
        }

        /// <summary>
        /// Gets the native back buffer.
        /// </summary>
        public IntPtr NativeBackBuffer
        {
            get
            {
                // This is the pointer of the BackBuffer render target view, not of the underlying
                // texture.
                return this.BackBuffer.NativePointer;
            }
        }

        /// <summary>
        /// Gets the native swap chain.
        /// </summary>
        public IntPtr NativeSwapChain
        {
            get
            {
                // Throws NullReferenceException if SwapChain has not been assigned yet.
                return this.SwapChain.NativePointer;
            }
        }
    }
}
