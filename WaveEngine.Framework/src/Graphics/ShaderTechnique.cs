namespace WaveEngine.Framework.Graphics
{
    using System;
    using System.IO;
    using Common;
    using Common.Helpers;
    using Common.IO;
    using Common.Graphics;
    using Services;

    /// <summary>
    /// Helper class for shader technique handling.
    /// </summary>
    public class ShaderTechnique
    {
        /// <summary>
        /// The shader folder.
        /// </summary>
        private static string shaderFolder;

        /// <summary>
        /// The vertex shader extension.
        /// </summary>
        private static string vertexShaderExtension;

        /// <summary>
        /// The pixel shader extension.
        /// </summary>
        private static string pixelShaderExtension;

        /// <summary>
        /// The geometry shader extension.
        /// </summary>
        private static string geometryShaderExtension;

        /// <summary>
        /// The graphics device.
        /// </summary>
        protected GraphicsDevice graphicsDevice;

        /// <summary>
        /// Initializes static members of the <see cref="ShaderTechnique" /> class.
        /// </summary>
        static ShaderTechnique()
        {
            var platform = WaveServices.Platform;

            // With no platform service available, the static setup falls back to the HLSL folder
            // and .fxo extensions.
            if (platform != null)
            {
                // These values are fixed once per AppDomain, so changing the adapter later has no
                // effect on the shader paths.
                if (platform.AdapterType == AdapterType.DirectX)
                {
                    ShaderTechnique.shaderFolder = "Shaders.HLSL";
                    ShaderTechnique.vertexShaderExtension = ".fxo";
                    ShaderTechnique.pixelShaderExtension = ".fxo";
                    ShaderTechnique.geometryShaderExtension = ".fxo";
                }
                else
                {
                    ShaderTechnique.shaderFolder = "Shaders.GLSL";
                    ShaderTechnique.vertexShaderExtension = ".vert";
                    ShaderTechnique.pixelShaderExtension = ".frag";
                    ShaderTechnique.geometryShaderExtension = ".geom";
                }
            }
            else
            {
                ShaderTechnique.shaderFolder = "Shaders.HLSL";
                ShaderTechnique.vertexShaderExtension = ".fxo";
                ShaderTechnique.pixelShaderExtension = ".fxo";
                ShaderTechnique.geometryShaderExtension = ".fxo";
            }
        }

        /// <summary>
        /// Gets the technique name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the VS Material folder
        /// </summary>
        public string VSMaterial
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the PS Material folder
        /// </summary>
        public string PSMaterial
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the GS Material folder
        /// </summary>
        public string GSMaterial
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the name of the vertex shader.
        /// </summary>
        public string VertexShader
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the pixel shader.
        /// </summary>
        public string PixelShader
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the geometry shader.
        /// </summary>
        public string GeometryShader
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the name of the root folder where assets folder is placed.
        /// </summary>
        public string RootFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether material is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the vertex format required for this technique.
        /// </summary>
        public VertexBufferFormat VertexFormat
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the symbols to define in the vertex shader.
        /// </summary>
        public string[] VertexShaderSymbols
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the symbols to define in the pixel shader.
        /// </summary>
        public string[] PixelShaderSymbols
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the symbols to define in the geometry shader.
        /// </summary>
        public string[] GeometryShaderSymbols
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the primary shader path used to find de shader files.
        /// </summary>
        /// <value>
        /// The primary shader path.
        /// </value>
        public string PixelShaderPrimaryPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the primary shader path used to find de shader files.
        /// </summary>
        /// <value>
        /// The primary shader path.
        /// </value>
        public string VertexShaderPrimaryPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderTechnique" /> class.
        /// </summary>
        /// <param name="name">The name of this technique.</param>
        /// <param name="rootFolder">The root folder where to search the shaders folder in the assembly. Use empty string to the root.</param>
        /// <param name="vertexShader">The name of the vertex shader.</param>
        /// <param name="pixelShader">The name of the pixel shader.</param>
        /// <param name="vertexFormat">The vertex format required for this technique.</param>
        /// <param name="vertexShaderSymbols">(Optional) List with the symbol to use in the vertex shader</param>
        /// <param name="pixelShaderSymbols">(Optional) List with the symbol to use in the pixel shader</param>
        public ShaderTechnique(string name, string rootFolder, string vertexShader, string pixelShader, VertexBufferFormat vertexFormat, string[] vertexShaderSymbols = null, string[] pixelShaderSymbols = null)
            : this(name, rootFolder, string.Empty, vertexShader, string.Empty, pixelShader, vertexFormat, vertexShaderSymbols, pixelShaderSymbols)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderTechnique" /> class.
        /// </summary>
        /// <param name="name">The name of this technique.</param>
        /// <param name="vsMaterial">The VS Material folder.</param>        
        /// <param name="vertexShader">The name of the vertex shader.</param>
        /// <param name="psMaterial">The PS Material folder.</param>
        /// <param name="pixelShader">The name of the pixel shader.</param>
        /// <param name="vertexShaderSymbols">(Optional) List with the symbol to use in the vertex shader</param>
        /// <param name="pixelShaderSymbols">(Optional) List with the symbol to use in the pixel shader</param>
        public ShaderTechnique(string name, string vsMaterial, string vertexShader, string psMaterial, string pixelShader, VertexBufferFormat vertexFormat, string[] vertexShaderSymbols = null, string[] pixelShaderSymbols = null)
            : this(name, string.Empty, vsMaterial, vertexShader, psMaterial, pixelShader, vertexFormat, vertexShaderSymbols, pixelShaderSymbols)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderTechnique" /> class.
        /// </summary>
        /// <param name="name">The name of this technique.</param>
        /// <param name="vertexShader">The name of the vertex shader.</param>
        /// <param name="pixelShader">The name of the pixel shader.</param>
        /// <param name="vertexShaderSymbols">(Optional) List with the symbol to use in the vertex shader</param>
        /// <param name="pixelShaderSymbols">(Optional) List with the symbol to use in the pixel shader</param>
        public ShaderTechnique(string name, string vertexShader, string pixelShader, VertexBufferFormat vertexFormat, string[] vertexShaderSymbols = null, string[] pixelShaderSymbols = null)
            : this(name, string.Empty, string.Empty, vertexShader, string.Empty, pixelShader, vertexFormat, vertexShaderSymbols, pixelShaderSymbols)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ShaderTechnique class.
        /// </summary>
        /// <param name="name">The name of this technique.</param>
        /// <param name="rootFolder">The root folder where to search the shaders folder in the assembly. Use empty string to the root.</param>
        /// <param name="vsMaterial">The VS Material folder.</param>        
        /// <param name="vertexShader">The name of the vertex shader.</param>
        /// <param name="psMaterial">The PS Material folder.</param>
        /// <param name="pixelShader">The name of the pixel shader.</param>
        /// <param name="vertexShaderSymbols">List with the symbol to use in the vertex shader</param>
        /// <param name="pixelShaderSymbols">(Optional) List with the symbol to use in the pixel shader</param>
        public ShaderTechnique(string name, string rootFolder, string vsMaterial, string vertexShader, string psMaterial, string pixelShader, VertexBufferFormat vertexFormat, string[] vertexShaderSymbols, string[] pixelShaderSymbols = null)
            : this(name, rootFolder, vsMaterial, vertexShader, psMaterial, pixelShader, null, null, vertexFormat, vertexShaderSymbols, pixelShaderSymbols, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ShaderTechnique class.
        /// </summary>
        /// <param name="name">The name of this technique.</param>
        /// <param name="rootFolder">The root folder where to search the shaders folder in the assembly. Use empty string to the root.</param>
        /// <param name="vsMaterial">The VS Material folder.</param>        
        /// <param name="vertexShader">The name of the vertex shader.</param>
        /// <param name="psMaterial">The PS Material folder.</param>
        /// <param name="pixelShader">The name of the pixel shader.</param>
        /// <param name="gsMaterial">The GS Material folder.</param>
        /// <param name="geometryShader">The name of the geometry shader.</param>
        /// <param name="vertexShaderSymbols">List with the symbol to use in the vertex shader</param>
        /// <param name="pixelShaderSymbols">(Optional) List with the symbol to use in the pixel shader</param>
        /// <param name="geometryShaderSymbols">(Optional) List with the symbol to use in the geometry shader</param>
        public ShaderTechnique(string name, string rootFolder, string vsMaterial, string vertexShader, string psMaterial, string pixelShader, string gsMaterial, string geometryShader, VertexBufferFormat vertexFormat, string[] vertexShaderSymbols, string[] pixelShaderSymbols = null, string[] geometryShaderSymbols = null)
        {
            this.Name = name;
            this.RootFolder = rootFolder;
            this.VSMaterial = vsMaterial;
            this.VertexShader = vertexShader;
            this.PSMaterial = psMaterial;
            this.PixelShader = pixelShader;
            this.GSMaterial = gsMaterial;
            this.GeometryShader = geometryShader;
            this.VertexFormat = vertexFormat;
            this.VertexShaderSymbols = vertexShaderSymbols;
            this.PixelShaderSymbols = pixelShaderSymbols;
            this.GeometryShaderSymbols = geometryShaderSymbols;
            // The device is captured at construction, so a technique created before the graphics
            // device exists keeps a null device and its initialization is skipped.
            this.graphicsDevice = WaveServices.GraphicsDevice;
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        /// <param name="material">Material that will used this technique</param>
        public void Initialize(Material material)
        {
            this.InitializeTechnique(material);
            this.IsInitialized = true;
        }

        /// <summary>
        /// Initializes the technique.
        /// </summary>
        /// <param name="material">Material that will used this technique</param>
        private void InitializeTechnique(Material material)
        {
            // With no device, or when this material already has the technique, nothing is loaded,
            // yet Initialize still marks the technique as initialized.
            if (this.graphicsDevice == null || this.graphicsDevice.TechniqueExists(material, this.Name))
            {
                return;
            }

            bool useGS = !string.IsNullOrEmpty(this.GeometryShader);

            string vertexShaderFile = this.VertexShader;
            string pixelShaderFile = this.PixelShader;
            string geometryShaderFile = this.GeometryShader;

            // Only on DirectX are the symbols appended to the file name, because each variant
            // ships as its own precompiled file, for example "vsLineBatch_A_B.fxo"; GLSL passes
            // the symbols to CreateTechnique instead.
            if (WaveServices.Platform.AdapterType == AdapterType.DirectX)
            {
                if (this.VertexShaderSymbols != null)
                {
                    for (int i = 0; i < this.VertexShaderSymbols.Length; i++)
                    {
                        vertexShaderFile += "_" + this.VertexShaderSymbols[i];
                    }
                }

                if (this.PixelShaderSymbols != null)
                {
                    for (int i = 0; i < this.PixelShaderSymbols.Length; i++)
                    {
                        pixelShaderFile += "_" + this.PixelShaderSymbols[i];
                    }
                }

                if (useGS && this.GeometryShaderSymbols != null)
                {
                    for (int i = 0; i < this.GeometryShaderSymbols.Length; i++)
                    {
                        geometryShaderFile += "_" + this.GeometryShaderSymbols[i];
                    }
                }
            }

            vertexShaderFile += ShaderTechnique.vertexShaderExtension;
            pixelShaderFile += ShaderTechnique.pixelShaderExtension;
            // The geometry file name is built even when there is no geometry shader, but it is
            // used only when useGS is true.
            geometryShaderFile += ShaderTechnique.geometryShaderExtension;

            Storage storage = WaveServices.Storage;

            // Content files take priority over embedded resources, and all the required shaders
            // must exist as content files or none of them are read from there.
            if (storage.ExistsContentFile(vertexShaderFile) &&
                storage.ExistsContentFile(pixelShaderFile) &&
                (!useGS || storage.ExistsContentFile(geometryShaderFile)))
            {
                byte[] vsdata;
                using (Stream stream = storage.OpenContentFile(vertexShaderFile))
                using (BinaryReader br = new BinaryReader(stream))
                {
                    // The cast to int limits a shader file to int.MaxValue bytes.
                    vsdata = br.ReadBytes((int)stream.Length);
                }

                byte[] psdata;
                using (Stream stream = storage.OpenContentFile(pixelShaderFile))
                using (BinaryReader br = new BinaryReader(stream))
                {
                    psdata = br.ReadBytes((int)stream.Length);
                }

                byte[] gsdata = null;
                if (useGS)
                {
                    using (Stream stream = storage.OpenContentFile(geometryShaderFile))
                    using (BinaryReader br = new BinaryReader(stream))
                    {
                        gsdata = br.ReadBytes((int)stream.Length);
                    }
                }

                this.graphicsDevice.CreateTechnique(
                        material,
                        this.Name,
                        vsdata,
                        psdata,
                        gsdata,
                        this.VertexFormat,
                        this.VertexShaderSymbols,
                        this.PixelShaderSymbols,
                        this.GeometryShaderSymbols);
            }
            else
            {
                Type matType = material.GetType();
                System.Reflection.Assembly asm = ReflectionHelper.GetTypeAssembly(matType);
                string asmName = asm.GetName().Name;

                string vertexShaderFullName = asmName + "." + vertexShaderFile;
                string pixelShaderFullName = asmName + "." + pixelShaderFile;
                string geometryShaderFullName = asmName + "." + geometryShaderFile;

                // A resource at the assembly root is tried first; failing that, the name becomes
                // root folder, shader folder, material folder, then file name, and each empty
                // material folder falls back to the material's type name.
                if (!ResourceLoader.EmbeddedResourceExists(asm, vertexShaderFullName))
                {
                    // An empty RootFolder, as opposed to null, means the resources sit directly
                    // under the assembly name.
                    string rootFolderName = this.RootFolder == string.Empty ? asmName : asmName + "." + this.RootFolder;
                    string vsName = this.VSMaterial == string.Empty ? matType.Name : this.VSMaterial;
                    string psName = this.PSMaterial == string.Empty ? matType.Name : this.PSMaterial;
                    string gsName = this.GSMaterial == string.Empty ? matType.Name : this.GSMaterial;

                    vertexShaderFullName = rootFolderName + "." + ShaderTechnique.shaderFolder + "." + vsName + "." + vertexShaderFile;
                    pixelShaderFullName = rootFolderName + "." + ShaderTechnique.shaderFolder + "." + psName + "." + pixelShaderFile;
                    geometryShaderFullName = rootFolderName + "." + ShaderTechnique.shaderFolder + "." + gsName + "." + geometryShaderFile;
                }

                // HLSL
                if (WaveServices.Platform.AdapterType == AdapterType.DirectX)
                {
                    byte[] vsdata = ResourceLoader.GetEmbeddedResourceData(asm, vertexShaderFullName);
                    byte[] psdata = ResourceLoader.GetEmbeddedResourceData(asm, pixelShaderFullName);
                    byte[] gsdata = useGS ? ResourceLoader.GetEmbeddedResourceData(asm, geometryShaderFullName) : null;

                    this.graphicsDevice.CreateTechnique(
                        material, 
                        this.Name, 
                        vsdata, 
                        psdata, 
                        gsdata,
                        this.VertexFormat,
                        this.VertexShaderSymbols,
                        this.PixelShaderSymbols,
                        this.GeometryShaderSymbols);
                }
                else // GLSL
                {
                    try
                    {
                        // On GLSL a missing resource is swallowed, so the technique is left
                        // unregistered and the problem shows up later as "Technique not found" in
                        // CheckFormatCompatibility.
                        string vsData = ResourceLoader.GetEmbeddedTextFile(asm, vertexShaderFullName);
                        string psData = ResourceLoader.GetEmbeddedTextFile(asm, pixelShaderFullName);
                        string gsData = useGS ? ResourceLoader.GetEmbeddedTextFile(asm, geometryShaderFullName) : null;

                        this.graphicsDevice.CreateTechnique(
                                                    material,
                                                    this.Name,
                                                    vsData,
                                                    psData,
                                                    gsData,
                                                    this.VertexFormat,
                                                    this.VertexShaderSymbols,
                                                    this.PixelShaderSymbols,
                                                    this.GeometryShaderSymbols);
                    }
                    catch (Exception)
                    {
                        // Shader not found.
                    }
                }
            }
        }
    }
}
