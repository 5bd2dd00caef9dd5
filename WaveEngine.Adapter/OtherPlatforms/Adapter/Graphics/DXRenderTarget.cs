/*
 * Wraps a Direct3D 11 texture with a shader-resource view and a render-target view built over it,
 * so the same texture can be drawn into and then sampled. The native-pointer properties expose
 * each of the three objects, and Dispose releases all three.
 */
using System;
using SharpDX.Direct3D11;

namespace WaveEngine.Adapter.Graphics
{
    public class DXRenderTarget : IDisposable
    {
        public RenderTargetView TargetView;
        public ShaderResourceView ResourceView;
        public Texture2D Target;
        bool disposed;

        public IntPtr NativeTargetView { get { return TargetView.NativePointer; } }
        public IntPtr NativeResourceView { get { return ResourceView.NativePointer; } }
        public IntPtr NativeTexture { get { return Target.NativePointer; } }


        /// <summary>
        /// Takes ownership of renderTarget: both views are created on it here, and it is disposed
        /// together with them.
        /// </summary>
        public DXRenderTarget(SharpDX.Direct3D11.Device d3dDevice, Texture2D renderTarget)
        {
            this.Target = renderTarget;           
            this.ResourceView = new ShaderResourceView(d3dDevice, this.Target);
            this.TargetView = new RenderTargetView(d3dDevice, this.Target);
            this.disposed = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The views are released before the texture they were created from.
                    this.TargetView.Dispose();
                    this.ResourceView.Dispose();
                    this.Target.Dispose();
                }

                disposed = true;
            }
        }

    }
}
