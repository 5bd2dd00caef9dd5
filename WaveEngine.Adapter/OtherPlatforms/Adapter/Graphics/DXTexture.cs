/*
 * Pairs a Direct3D 11 texture with a shader-resource view created over it for sampling, and
 * releases both, view first, on the first Dispose call.
 */
using System;
using SharpDX.Direct3D11;

namespace WaveEngine.Adapter.Graphics
{
    internal class DXTexture : IDisposable
    {
        public ShaderResourceView Resource;
        public Texture2D Texture;
        bool disposed;

        /// <summary>
        /// The passed texture is disposed together with the view when this object is disposed.
        /// </summary>
        public DXTexture(Device d3dDevice, Texture2D texture)
        {
            this.Texture = texture;
            this.Resource = new ShaderResourceView(d3dDevice, this.Texture);            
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
                    this.Resource.Dispose();
                    this.Texture.Dispose();
                }

                disposed = true;
            }
        }
    }
}
