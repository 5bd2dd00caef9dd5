/*
 * Builds GLSL programs for an engine Effect and records where each program expects its inputs. A
 * GLSLTechnique compiles vertex, fragment and optional geometry sources with a version line and
 * defines prepended, links them, then uses reflection over the effect to look up uniform locations
 * for its matrices, texture properties and parameters, and attribute locations for each vertex
 * element. Attribute locations are keyed by usage name plus usage index, and SetVertexArrayObject
 * uses that key to connect a vertex buffer's elements to the program's attributes. GLSLShader
 * itself is only a name-to-technique map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.OpenGL
{
    /// <summary>
    /// Techniques are keyed by name and added by callers; the constructor only creates the empty
    /// map.
    /// </summary>
    class GLSLShader
    {
        public Dictionary<string, GLSLTechnique> Techniques;

        public GLSLShader(Effect effect)
        {
            this.Techniques = new Dictionary<string, GLSLTechnique>();
        }
    }

    class GLSLTechnique
    {
        private const int ShaderLogLength = 1024;

        private int vertexShaderHandle;
        private int fragmentShaderHandle;
        private int geometryShaderHandle;
        /// <summary>
        /// Map from vertex format to a per-buffer-handle dictionary; SetVertexArrayObject creates
        /// the entry for each format it sees.
        /// </summary>
        private Dictionary<VertexBufferFormat, Dictionary<uint, uint>> vertexArrayObjects;

        public int ProgramHandle;
        public Dictionary<string, ShaderUniform> MatrixUniforms;
        public Dictionary<string, ShaderUniform> ParameterUniforms;
        public Dictionary<string, ShaderUniform> TextureUniforms;
        public Dictionary<string, ShaderAttribute> Attributes;
        /// <summary>
        /// Keys are the usage enum name followed by the usage index, e.g. a usage X with index 1
        /// gives "X1"; values are GL attribute locations, -1 when the program has no such active
        /// attribute.
        /// </summary>
        public Dictionary<string, int> AttributeLocationByUsageName;
        public VertexBufferFormat VertexBufferFormat;

        public GLSLTechnique(string vertexShader, string fragmentShader, string geometryShader, Effect effect, VertexBufferFormat vbLayout,
            string[] vertexShaderSymbols, string[] pixelShaderSymbols, string[] geometryShaderSymbols)
        {
            this.Attributes = new Dictionary<string, ShaderAttribute>();
            this.AttributeLocationByUsageName = new Dictionary<string, int>();
            this.vertexArrayObjects = new Dictionary<VertexBufferFormat, Dictionary<uint, uint>>();

            this.VertexBufferFormat = vbLayout;
            this.vertexShaderHandle = this.CompileShader(ShaderType.VertexShader, vertexShader, vertexShaderSymbols);
            this.fragmentShaderHandle = this.CompileShader(ShaderType.FragmentShader, fragmentShader, pixelShaderSymbols);

            // Without a geometry source the handle stays 0, which is what decides below whether a
            // geometry shader is attached.
            if (!string.IsNullOrEmpty(geometryShader))
            {
                this.geometryShaderHandle = this.CompileShader(ShaderType.GeometryShader, geometryShader, geometryShaderSymbols);
            }

            this.ProgramHandle = GL.CreateProgram();
            GL.AttachShader(this.ProgramHandle, this.vertexShaderHandle);
            GL.AttachShader(this.ProgramHandle, this.fragmentShaderHandle);

            if (this.geometryShaderHandle != 0)
            {
                GL.AttachShader(this.ProgramHandle, this.geometryShaderHandle);
            }

            // Linking must come before FillUniforms, since GL reports attribute and uniform
            // locations only for a linked program.
            GL.LinkProgram(this.ProgramHandle);

            this.FillUniforms(effect);
        }

        /// <summary>
        /// A duplicate name throws InvalidOperationException; the location is queried from the
        /// linked program and stored both on the attribute and under its usage key, and a repeated
        /// usage key also makes Add throw.
        /// </summary>
        public void AddAttribute(string name, ShaderAttribute attribute)
        {
            if (this.Attributes.ContainsKey(name))
            {
                throw new InvalidOperationException("Attribute with name " + name + " already exists");
            }

            attribute.Location = GL.GetAttribLocation(ProgramHandle, name);

            AttributeLocationByUsageName.Add(attribute.Usage.ToString() + attribute.UsageIndex.ToString(), attribute.Location);
            Attributes.Add(name, attribute);
        }

        /// <summary>
        /// Binds the buffer to ArrayBuffer and, for each element in order, enables and describes
        /// the matching attribute using the format's stride and the element's byte offset; values
        /// are passed as not normalized.
        /// </summary>
        public void SetVertexArrayObject(uint vertexBufferHandle, VertexBufferFormat format)
        {
            if (!vertexArrayObjects.ContainsKey(format))
            {
                vertexArrayObjects.Add(format, new Dictionary<uint, uint>());
            }

            Dictionary<uint, uint> dictionary = vertexArrayObjects[format];

            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBufferHandle);

            int elementCount = format.VertexElements.Length;

            // Don't change the order of the VertexAttribPointer calls.
            for (int i = 0; i < elementCount; i++)
            {
                VertexElementProperties properties = format.VertexElements[i];

                // Matching is by usage and index against the attributes found for this technique's
                // own format at construction, so an element of another format is used only when
                // its usage key matches one of those.
                int attributeLocation = this.FindVertexElementAttributeLocation(properties);

                // -1 covers both an unknown usage key and an attribute the program does not use;
                // such elements are skipped.
                if (attributeLocation != -1)
                {
                    GL.EnableVertexAttribArray(attributeLocation);

                    GL.VertexAttribPointer(attributeLocation , properties.Format.AttributePointerSize(), properties.Format.AttributePointerVertexType(),
                        false, format.Stride, new IntPtr(properties.Offset));
                }
            }
        }

        public int FindVertexElementAttributeLocation(VertexElementProperties properties)
        {
            string usageName = properties.Usage.ToString() + properties.UsageIndex.ToString();

            if (AttributeLocationByUsageName.ContainsKey(usageName))
            {
                return AttributeLocationByUsageName[usageName];
            }

            return -1;
        }

        /// <summary>
        /// Sends two source strings: a prefix holding the version line and one define line per
        /// symbol, then the source itself, so the version always comes first and the defines
        /// precede the code.
        /// </summary>
        private int CompileShader(ShaderType shaderType, string shaderSource, string[] symbols)
        {
            int shader = GL.CreateShader(shaderType);

            string[] shaders;

            if (symbols != null)
            {
                shaders = new string[2];
                shaders[1] = shaderSource;

                StringBuilder builder = new StringBuilder();
                builder.Append("#version 120\n");

                for (int i = 0; i < symbols.Length; i++)
                {
                    builder.Append("#define ").Append(symbols[i]).Append("\n");
                }

                shaders[0] = builder.ToString();
            }
            else
            {
                shaders = new string[2];
                shaders[0] = "#version 120\n";
                shaders[1] = shaderSource;
            }

            // Explicit lengths are passed, so GL reads each string by its length instead of
            // relying on a terminator.
            int[] shaderLengths = new int[shaders.Length];

            for (int i = 0; i < shaders.Length; i++)
            {
                shaderLengths[i] = shaders[i].Length;
            }

            unsafe
            {
                // Pinning the length array keeps its address fixed for the duration of the
                // ShaderSource call.
                fixed (int* lengths = &shaderLengths[0])
                {
                    GL.ShaderSource(shader, shaders.Length, shaders, lengths);
                }
            }

            GL.CompileShader(shader);

            return shader;
        }

        private void FillUniforms(Effect effect)
        {
            this.MatrixUniforms = new Dictionary<string, ShaderUniform>();
            this.ParameterUniforms = new Dictionary<string, ShaderUniform>();
            this.TextureUniforms = new Dictionary<string, ShaderUniform>();

            // Load vertex attributes
            foreach (VertexElementProperties vertexElement in this.VertexBufferFormat.VertexElements)
            {
                // Each vertex element becomes an attribute named by its usage key, so the shader's
                // attribute names must follow that pattern, e.g. "X0".
                this.AddAttribute(vertexElement.Usage.ToString() + vertexElement.UsageIndex.ToString(),
                    new ShaderAttribute(vertexElement.Format, vertexElement.Usage, vertexElement.UsageIndex));
            }

            // Load Matrices
            var matrixType = effect.Matrices.GetType();

            // Every public field of the Matrices object's type is looked up by its own name; a
            // field the program does not use gets location -1.
            foreach (var fieldInfo in matrixType.GetFields())
            {
                var location = GL.GetUniformLocation(ProgramHandle, fieldInfo.Name);

                MatrixUniforms.Add(fieldInfo.Name, new ShaderUniform()
                {
                    Location = location
                });
            }

            // Texture uniforms are keyed by a running index "0", "1", ... in the order reflection
            // returns the effect's Texture-typed properties, not by property name.
            int textureIndex = 0;

            // Load Samplers
            foreach (var propertyInfo in effect.GetType().GetProperties())
            {
                if (typeof(Texture).IsAssignableFrom(propertyInfo.PropertyType))
                {
                    // Texture Uniform
                    var location = GL.GetUniformLocation(ProgramHandle, propertyInfo.Name);

                    TextureUniforms.Add(textureIndex.ToString(), new ShaderUniform()
                    {
                        Location = location
                    });
                    textureIndex++;
                }
            }

            // Load Uniforms
            if (effect.Parameters != null)
            {
                foreach (var fieldInfo in effect.Parameters.GetType().GetFields())
                {
                    // Field values are read to test their runtime type; Vector2 to Vector4, Matrix
                    // and primitive types map to one uniform named after the field.
                    var value = fieldInfo.GetValue(effect.Parameters);
                    var fieldType = value.GetType();

                    if ((fieldType.FullName == "WaveEngine.Common.Math.Vector2") ||
                        (fieldType.FullName == "WaveEngine.Common.Math.Vector3") ||
                        (fieldType.FullName == "WaveEngine.Common.Math.Vector4") ||
                        (fieldType.FullName == "WaveEngine.Common.Math.Matrix") ||
                        (fieldType.IsPrimitive))
                    {
                        var location = GL.GetUniformLocation(ProgramHandle, fieldInfo.Name);

                        ParameterUniforms.Add(fieldInfo.Name, new ShaderUniform()
                        {
                            Location = location
                        });
                    }
                    else
                    {
                        // Any other value is treated as a group of uniforms: each of its fields
                        // becomes a uniform named field name plus inner field name, e.g. field L
                        // with inner field C gives "LC"; only one level is expanded.
                        var paramLocations = value.GetType().GetFields();

                        if (paramLocations != null && paramLocations.Length > 0)
                        {
                            foreach (System.Reflection.FieldInfo paramLocation in paramLocations)
                            {
                                string uniformName = fieldInfo.Name + paramLocation.Name;
                                var location = GL.GetUniformLocation(ProgramHandle, uniformName);

                                // Add throws if two expansions produce the same uniform name.
                                ParameterUniforms.Add(uniformName, new ShaderUniform()
                                {
                                    Location = location
                                });
                            }
                        }
                    }
                }
            }
        }
    }
}
