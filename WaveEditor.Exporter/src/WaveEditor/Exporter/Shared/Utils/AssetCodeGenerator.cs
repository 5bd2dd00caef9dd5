/*
 * Builds a C# source file that declares a public sealed class named WaveContent, whose nested
 * classes mirror a content directory tree and whose string constants hold each asset's logical
 * path. The constructor creates one CodeDOM compile unit, namespace and root class, and these
 * persist across calls. AddAssets, AddScenesAndMaterials, AddGameInfo and AddLayers each append
 * members to that root class, and Reset empties it. AddDirectoryFiles walks directories
 * recursively, reusing a nested class when its sanitized name already exists, and
 * CreateSanitizedIdentifier turns names into identifiers with numeric suffixes against clashes.
 * Generate writes the unit to WaveContent.cs, reading the namespace from an existing copy of that
 * file when one is present.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using System.Xml.Linq;

namespace WaveEditor.Exporter.Shared.Utils
{
    /// <summary>
    /// C# code generator.
    /// </summary>
    public class AssetCodeGenerator
    {
        /// <summary>
        /// Generated class name.
        /// </summary>
        public static readonly string GeneratedClassName = "WaveContent";

        /// <summary>
        /// Code provider.
        /// </summary>
        private CodeDomProvider codeProvider;

        /// <summary>
        /// Main code generator unit.
        /// </summary>
        private CodeCompileUnit targetUnit;

        /// <summary>
        /// Namespace of code.
        /// </summary>
        private CodeNamespace codeNamespace;

        /// <summary>
        /// Class of code.
        /// </summary>
        private CodeTypeDeclaration rootClass;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetCodeGenerator" /> class.
        /// </summary>
        public AssetCodeGenerator()
        {
            // The same provider serves two purposes: it emits the final source in Generate and it
            // supplies CreateValidIdentifier in CreateSanitizedIdentifier.
            this.codeProvider = CodeDomProvider.CreateProvider("CSharp");
            this.codeNamespace = new CodeNamespace();
            this.codeNamespace.Imports.Add(new CodeNamespaceImport("System"));

            // The unit, namespace and root class are wired together once here, so later calls only
            // add members to rootClass and Generate only sets the namespace name and comments.
            this.targetUnit = new CodeCompileUnit();
            this.targetUnit.Namespaces.Add(this.codeNamespace);

            this.rootClass = new CodeTypeDeclaration(GeneratedClassName);
            this.rootClass.IsClass = true;
            this.rootClass.Attributes = MemberAttributes.Static;
            this.rootClass.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
            this.codeNamespace.Types.Add(this.rootClass);
        }

        public void Reset()
        {
            // Only the root class members are cleared; the namespace, its System import and its
            // comments stay, so the same instance can be filled again and regenerated.
            this.rootClass.Members.Clear();
        }

        /// <summary>
        /// Adds the field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        private void AddField(string name, string type, string summary)
        {
            CodeMemberField field = new CodeMemberField();
            field.Name = name;
            field.Type = new CodeTypeReference(type);
            field.Attributes = MemberAttributes.Public | MemberAttributes.Static;

            // The second argument true marks the comment as a documentation comment, so CodeDOM
            // emits it with the /// prefix.
            CodeComment summaryComment = new CodeComment("<summary> " + summary + "</summary>", true);
            field.Comments.Add(new CodeCommentStatement(summaryComment));

            this.rootClass.Members.Add(field);
        }

        /// <summary>
        /// Adds the source assets.
        /// </summary>
        public void AddAssets(string contentDirectory)
        {
            // The array is passed as validExtensions, so only files whose lowercased extension is
            // .winfo become fields here, and trimExtension true drops the extension from each
            // generated path.
            string[] exclude = new string[] { ".winfo" };
            this.AddDirectoryFiles(contentDirectory, "Content", null, exclude, true);
        }

        public void AddGameInfo(string gameInfoPath)
        {
            // Emitted as a public const string named GameInfo whose value is the path exactly as
            // passed in.
            CodeMemberField gameInfoProperty = new CodeMemberField();
            gameInfoProperty.Attributes = MemberAttributes.Public | MemberAttributes.Const;
            gameInfoProperty.Name = "GameInfo";
            gameInfoProperty.InitExpression = new CodePrimitiveExpression(gameInfoPath);
            gameInfoProperty.Type = new CodeTypeReference(typeof(string));
            this.rootClass.Members.Add(gameInfoProperty);
            CodeComment gameInfoComment = new CodeComment("<summary> Path to " + gameInfoPath + " </summary>", true);
            gameInfoProperty.Comments.Add(new CodeCommentStatement(gameInfoComment));
        }

        public void AddLayers(string gameInfoPath)
        {
            // Create a struct with info about render layers
            var layersStruct = new CodeTypeDeclaration();
            // IsStruct is false, so RenderLayers is emitted as a nested class. It is added before
            // the XML is read, so it appears even when no layers are found.
            layersStruct.Name = "RenderLayers";
            layersStruct.IsStruct = false;
            layersStruct.Attributes = MemberAttributes.Static;
            layersStruct.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
            this.rootClass.Members.Add(layersStruct);

            // Get render layers from game info and generate a field for each one
            var gameInfo = XDocument.Load(gameInfoPath);
            // Searches the whole document tree for the first RenderLayers element in that XML
            // namespace; when none exists the nested class stays empty.
            var renderLayers = this.FindNode(gameInfo.Root, XName.Get("RenderLayers", "WaveEngine.Framework.Models.Settings.Categories"));
            if (renderLayers != null)
            {
                foreach (var layer in renderLayers.Elements())
                {
                    // A layer without a Name or Id element makes .Value throw, and a non-integer
                    // Id makes int.Parse throw; either way the exception is caught here, that
                    // layer is skipped and the remaining layers are still added.
                    try
                    {
                        string name = layer.Element(XName.Get("Name", "WaveEngine.Framework.Graphics.Layer")).Value;
                        int id = int.Parse(layer.Element(XName.Get("Id", "WaveEngine.Framework.Graphics.Layer")).Value);

                        var renderLayerField = new CodeMemberField();
                        renderLayerField.Attributes = MemberAttributes.Public | MemberAttributes.Const;
                        // The layer name becomes the field name as written in the XML, without
                        // going through CreateSanitizedIdentifier.
                        renderLayerField.Name = name;
                        renderLayerField.InitExpression = new CodePrimitiveExpression(id);
                        renderLayerField.Type = new CodeTypeReference(typeof(int));
                        layersStruct.Members.Add(renderLayerField);
                        var summaryComment = new CodeComment("<summary>Id of " + name + "</summary>", true);
                        renderLayerField.Comments.Add(new CodeCommentStatement(summaryComment));
                    }
                    catch (Exception)
                    {}
                }
            }
        }

        private XElement FindNode(XElement root, XName xName)
        {
            // Pre-order depth-first search: the element itself is checked first, then each child
            // subtree in document order, so the first match in document order wins; null means no
            // match anywhere below root.
            if (root.Name == xName)
            {
                return root;
            }

            foreach (var child in root.Elements())
            {
                var childRes = this.FindNode(child, xName);
                if (childRes != null)
                {
                    return childRes;
                }
            }

            return null;
        }

        public void AddScenesAndMaterials(string contentDirectory)
        {
            // Uses the same "Content" logical root and the root class as AddAssets, so when both
            // run their nested folder classes are merged by the lookup in AddDirectoryFiles.
            // trimExtension false keeps each file's extension in its generated path.
            this.AddDirectoryFiles(contentDirectory, "Content", null, ExportService.WaveExtensions, false);
        }

        /// <summary>
        /// Adds the directory files.
        /// </summary>
        /// <param name="rootDirectory">The root directory.</param>
        /// <param name="logicPath">The logic path.</param>
        /// <param name="parentClass">The parent class.</param>
        /// <param name="validExtensions">The valid extensions.</param>
        private void AddDirectoryFiles(string rootDirectory, string logicPath, CodeTypeDeclaration parentClass, string[] validExtensions, bool trimExtension)
        {
            // Each call handles one directory: it emits a const per matching file, then recurses
            // into subdirectories with the class it used as the new parent.
            DirectoryInfo di = new DirectoryInfo(rootDirectory);

            // Only the file's extension is lowercased before the comparison, so entries in
            // validExtensions have to be lowercase to match.
            FileInfo[] validFiles =
                di.GetFiles().Where(f => validExtensions.Contains(Path.GetExtension(f.Name).ToLower())).ToArray();
            DirectoryInfo[] childDirectories = di.GetDirectories();

            // A directory with no matching files and no subdirectories gets no class; one that
            // only has subdirectories still gets a class, even if those turn out to be empty.
            if (validFiles.Length > 0 || childDirectories.Length > 0)
            {
                string dirName = Path.GetFileName(rootDirectory);
                List<string> codeList = new List<string>();

                CodeTypeDeclaration classWrapper;
                // The top-level call writes straight into the root class, so the content
                // directory's own name never becomes a class.
                if (parentClass == null)
                {
                    classWrapper = this.rootClass;
                }
                else
                {
                    string classIdentifier = this.CreateSanitizedIdentifier(dirName, null);
                    // Sanitized without an existing-members list, so no suffix is added. Two
                    // folders whose names sanitize alike, such as "my-folder" and "my folder"
                    // (both "my_folder"), share one class instead of getting two.
                    classWrapper = parentClass.Members.OfType<CodeTypeDeclaration>().FirstOrDefault(c => c.Name == classIdentifier);
                    if (classWrapper == null)
                    {
                        classWrapper = new CodeTypeDeclaration();
                        classWrapper.Name = classIdentifier;
                        classWrapper.IsStruct = false;
                        classWrapper.Attributes = MemberAttributes.Static;
                        classWrapper.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
                        parentClass.Members.Add(classWrapper);
                    }
                }

                ////Generate file fields
                foreach (FileInfo fileInfo in validFiles)
                {
                    var withoutExtensions = Path.GetFileNameWithoutExtension(fileInfo.Name);
                    var assetNameWithOrWitoutExtensions = trimExtension ? withoutExtensions : fileInfo.Name;
                    // The logical path always uses '/' regardless of platform; for logicPath
                    // "Content/Textures" and file "hero.png" with trimExtension true it becomes
                    // "Content/Textures/hero".
                    string path = string.Format("{0}/{1}", logicPath, assetNameWithOrWitoutExtensions);

                    // Uniqueness is checked against everything already in the class, nested
                    // classes included, so "a.png" followed by "a.jpg" yields the identifiers "a"
                    // and "a_1".
                    var fileIdentifier = this.CreateSanitizedIdentifier(withoutExtensions, classWrapper.Members);
                    codeList.Add(fileIdentifier);
                    CodeMemberField assetProperty = new CodeMemberField();
                    assetProperty.Attributes = MemberAttributes.Public | MemberAttributes.Const;
                    assetProperty.Name = fileIdentifier;
                    assetProperty.InitExpression = new CodePrimitiveExpression(path);
                    assetProperty.Type = new CodeTypeReference(typeof(string));
                    classWrapper.Members.Add(assetProperty);

                    var summaryComment = new CodeComment("<summary> Path to " + path + " </summary>", true);
                    assetProperty.Comments.Add(new CodeCommentStatement(summaryComment));

                    // If the file is a spritesheet => Add to the classWrapper (spritesheetClass), which will be a sub-class of the folder-class, an struct containing a field for each sprite contained in the spritesheet
                    if (Path.GetExtension(fileInfo.Name) == ".winfo")
                    {
                        var serializer = SerializerFactory.GetSerializer<AssetModel>();

                        using (var sr = File.OpenRead(fileInfo.FullName))
                        {
                            AssetModel assetModel = (AssetModel)serializer.Deserialize(sr);
                            // Files whose deserialized asset is not a SpriteSheetModel get only
                            // their path constant.
                            SpriteSheetModel spritesheetModel = assetModel.Asset as SpriteSheetModel;
                            if (spritesheetModel != null)
                            {
                                var spritesheetClass = new CodeTypeDeclaration();
                                // The struct name is built from the already unique file identifier
                                // plus a suffix and is not itself checked against existing
                                // members.
                                spritesheetClass.Name = fileIdentifier + "_TextureName";
                                spritesheetClass.IsStruct = true;
                                spritesheetClass.Attributes = MemberAttributes.Static;
                                spritesheetClass.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
                                classWrapper.Members.Add(spritesheetClass);
                                var summaryClassComment = new CodeComment("<summary> Texture names from spritesheet " + path + " </summary>", true);
                                spritesheetClass.Comments.Add(new CodeCommentStatement(summaryClassComment));

                                if (spritesheetModel.Resources != null)
                                {
                                    foreach (string resourceKey in spritesheetModel.Resources.Keys)
                                    {
                                        // The identifier is made unique within the struct only,
                                        // while the constant's value keeps the original,
                                        // unsanitized resource key.
                                        string resourceIdentifier = this.CreateSanitizedIdentifier(resourceKey, spritesheetClass.Members);

                                        CodeMemberField resourceProperty = new CodeMemberField();
                                        resourceProperty.Attributes = MemberAttributes.Public | MemberAttributes.Const;
                                        resourceProperty.Name = resourceIdentifier;
                                        resourceProperty.InitExpression = new CodePrimitiveExpression(resourceKey);
                                        resourceProperty.Type = new CodeTypeReference(typeof(string));
                                        spritesheetClass.Members.Add(resourceProperty);
                                    }
                                }
                                else
                                {
                                    // In this case the struct is still emitted, just without
                                    // fields.
                                    Console.WriteLine("Warning: There is no resources specified for " + fileInfo.FullName);
                                }
                            }
                        }
                    }
                }

                ////Reqursive call to internal folders
                foreach (DirectoryInfo subDirectory in childDirectories)
                {
                    // The logical path extends the parent's with the directory name, and passing
                    // classWrapper as the parent makes each subfolder a class nested in its
                    // folder's class.
                    string subDirectoryPath = ExportService.PathCombine(rootDirectory, subDirectory.Name);
                    string subDirectoryLogicPath = string.Format("{0}/{1}", logicPath, Path.GetFileName(subDirectoryPath));
                    this.AddDirectoryFiles(subDirectoryPath, subDirectoryLogicPath, classWrapper, validExtensions, trimExtension);
                }
            }
        }

        /// <summary>
        /// Creates a new identifier sanitized validating it to be unique, replacing non supported characters and checking numbers at the beggining.
        /// </summary>
        /// <param name="proposedIdentifier">Identifier proposed.</param>
        /// <param name="existingMembers">Existing fields in the class to check for duplicates.</param>
        /// <returns>Sanitized identifier.</returns>
        private string CreateSanitizedIdentifier(string proposedIdentifier, CodeTypeMemberCollection existingMembers)
        {
            var result = this.codeProvider.CreateValidIdentifier(proposedIdentifier);

            // Listed punctuation becomes a space and whitespace runs then collapse to one
            // underscore: "my-file (2)" turns into "my file  2 " and then "my_file_2_". Characters
            // outside the list pass through unchanged.
            string pattern = @"[\.,~#%&*{}@()/:<>?|""-]";
            string replacement = " ";
            Regex rgx = new Regex(pattern);
            string noSpecialCharacters = rgx.Replace(proposedIdentifier, replacement);

            // replace whitespace for _ 
            string sanitizedIdentifier = Regex.Replace(noSpecialCharacters, @"\s+", "_");

            // add _ if the variable starts with a number
            if (Regex.IsMatch(sanitizedIdentifier, "^\\d"))
            {
                sanitizedIdentifier = string.Format("_{0}", sanitizedIdentifier);
            }

            var unexistingIdentifier = sanitizedIdentifier;
            int count = 1;

            // Callers passing null, as for folder class names, get no uniqueness check at all.
            if (existingMembers != null)
            {
                var members = existingMembers.OfType<CodeTypeMember>();

                // The suffix is always appended to the sanitized base rather than to the last
                // candidate, so clashes produce name_1, name_2 and so on.
                while (members.Any(m => m.Name == unexistingIdentifier))
                {
                    unexistingIdentifier = sanitizedIdentifier + "_" + count;
                    count++;
                }
            }

            return unexistingIdentifier;
        }

        /// <summary>
        /// Generates the code and writes it to the disk.
        /// </summary>
        /// <param name="defaultNamespace">Namespace if file hasn't a existing version.</param>
        /// <param name="outputPath">Path to write the file.</param>
        public void Generate(string defaultNamespace, string outputPath)
        {
            // The output file always has the fixed name WaveContent.cs inside outputPath.
            string generatedFilePath = Path.Combine(outputPath, GeneratedClassName) + ".cs";
            string existingClassNamespace = this.GetExistingFileNamespace(generatedFilePath);
            // A namespace read from an existing generated file takes precedence, so a namespace
            // the user edited into that file survives regeneration; defaultNamespace applies only
            // when the lookup returns null.
            this.codeNamespace.Name = existingClassNamespace ?? defaultNamespace;
            // Clearing first keeps repeated Generate calls from piling up one timestamp comment
            // per call.
            this.codeNamespace.Comments.Clear();

            // DateTime.Now is local time, so the output text changes on every generation even when
            // the assets are unchanged.
            CodeComment outputComment = new CodeComment("File generated on " + DateTime.Now);
            this.codeNamespace.Comments.Add(new CodeCommentStatement(outputComment));

            // StreamWriter with a path overwrites any existing file rather than appending to it.
            using (StreamWriter writer = new StreamWriter(generatedFilePath))
            {
                CodeGeneratorOptions options = new CodeGeneratorOptions
                {
                    BracingStyle = "C"
                };
                this.codeProvider.GenerateCodeFromCompileUnit(this.targetUnit, writer, options);
            }
        }

        /// <summary>
        /// Gets the user's namespace from an existing file.
        /// </summary>
        /// <param name="existingFilePath">Path of the existing file.</param>
        /// <returns>Namespace selected by the user if it exists.</returns>
        private string GetExistingFileNamespace(string existingFilePath)
        {
            string existingClassNamespace = null;
            if (File.Exists(existingFilePath))
            {
                var fileContent = File.ReadAllText(existingFilePath);
                // Comments and string literals are removed first, so a "namespace" word inside
                // them is not matched. When the file exists but nothing matches, the group's Value
                // is an empty string, not null.
                existingClassNamespace = Regex.Match(this.RemoveCommentedLines(fileContent), @"namespace\s(?<NS>[^\s]*)").Groups["NS"].Value;
            }

            return existingClassNamespace;
        }

        /// <summary>
        /// Removes the commented lines from input string
        /// </summary>
        /// <param name="inputString">Input string</param>
        /// <returns>An string with no commented lines</returns>
        private string RemoveCommentedLines(string inputString)
        {
            string blockCommentsRGPattern = @"/\*(.*?)\*/";
            string lineCommentsRGPattern = @"//(.*?)\r?\n";
            string strLiteralsRGPattern = "\"((\\\\[^\\n]|[^\"\\n])*)\"";
            string verbatimStrLiteralsRGPattern = "@(\"[^\"]*\")+";
            // Block comments, line comments and both kinds of string literal are matched by one
            // alternation, scanned left to right, so comment markers inside a literal are consumed
            // as part of the literal.
            return Regex.Replace(
                inputString,
                blockCommentsRGPattern + "|" + lineCommentsRGPattern + "|" + strLiteralsRGPattern + "|" + verbatimStrLiteralsRGPattern,
                (Match me) =>
                {
                    string theMatch = me.Value;
                    // Literals are returned unchanged; line comments become a newline so line
                    // breaks are kept, and block comments are removed. Singleline lets the lazy
                    // block pattern span lines, while the line pattern needs a trailing newline,
                    // so a // comment on the last line without one is left in place.
                    if (theMatch.StartsWith("/*") || theMatch.StartsWith("//"))
                    {
                        return theMatch.StartsWith("//") ? Environment.NewLine : string.Empty;
                    }

                    return theMatch;
                },
                RegexOptions.Singleline);
        }
    }
}
