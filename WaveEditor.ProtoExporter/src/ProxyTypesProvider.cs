/*
 * Reads .NET assemblies with Mono.Cecil, keeps the types of those marked with the
 * WaveEngineAssembly attribute, and rebuilds a subset of them as CodeDom declarations that it
 * compiles in memory into a proxy assembly. Callers first call AddAssemblyTypes for each assembly,
 * which fills a shared full-name-to-definition dictionary, and then call Build. Build starts from
 * the DataContract types in that dictionary and also generates every registered type that their
 * base types, constraints and data members refer to. The generated types keep only DataMember
 * fields and properties, enum values, inheritance and interfaces, and copies of the DataContract,
 * DataMember, EnumMember and Flags attributes. The compiled result is exposed through the Assembly
 * property.
 */
using Microsoft.CSharp;
using Mono.Cecil;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using WaveEngine.Common.Attributes;

namespace WaveEditor.ProtoExporter
{
    /// <summary>
    /// Holds state between calls: AddAssemblyTypes fills the type dictionary, and Build reads it
    /// and sets Assembly, which stays null until a Build succeeds.
    /// </summary>
    public class ProxyTypesProvider
    {
        /// <summary>
        /// DataContract metadata full name.
        /// </summary>
        private const string DATACONTRACT_FULLNAME = "System.Runtime.Serialization.DataContractAttribute";

        /// <summary>
        /// DataMember metadata full name.
        /// </summary>
        private const string DATAMEMBER_FULLNAME = "System.Runtime.Serialization.DataMemberAttribute";

        /// <summary>
        /// EnumMember metadata full name.
        /// </summary>
        private const string ENUMMEMBER_FULLNAME = "System.Runtime.Serialization.EnumMemberAttribute";

        /// <summary>
        /// Flags metadata full name.
        /// </summary>
        private const string FLAGS_FULLNAME = "System.FlagsAttribute";

        /// <summary>
        /// WaveEngine Assembly metadata full name.
        /// </summary>
        private const string WAVEENGINEASSEMBLY_FULLNAME = "WaveEngine.Common.Attributes.WaveEngineAssembly";

        /// <summary>
        /// All types found in foreign assemblies.
        /// </summary>
        private Dictionary<string, TypeDefinition> allTypesDefinitionsByName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyTypesProvider"/> class.
        /// </summary>
        public ProxyTypesProvider()
        {
            // Keys are Cecil full names, so a nested type is stored under a name such as
            // Game.Outer/Inner.
            this.allTypesDefinitionsByName = new Dictionary<string, TypeDefinition>();
        }

        /// <summary>
        /// Gets the assembly built by the ExportProxy.
        /// </summary>
        /// <value>
        /// The runtime assembly.
        /// </value>
        public Assembly Assembly { get; private set; }

        /// <summary>
        /// Adds the assembly types.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        public void AddAssemblyTypes(string assemblyPath)
        {
            // Only BadImageFormatException is swallowed, so files that are not .NET assemblies are
            // skipped quietly while other failures, such as a missing file, reach the caller.
            try
            {
                var assembly = AssemblyDefinition.ReadAssembly(assemblyPath);
                // Types from assemblies without the marker are never registered, so they are never
                // generated, even when a registered type refers to them.
                if (!assembly.CustomAttributes.Any(x => x.AttributeType.FullName == WAVEENGINEASSEMBLY_FULLNAME))
                {
                    return;
                }

                // MainModule.Types lists only top-level types; nested types reach the dictionary
                // because each dequeued type enqueues its own nested types.
                Queue<TypeDefinition> typesToProcess = new Queue<TypeDefinition>(assembly.MainModule.Types);
                while (typesToProcess.Any())
                {
                    TypeDefinition type = typesToProcess.Dequeue();
                    // The <Module> pseudo-type holds module-level members and is not a real type
                    // to export.
                    if (type.Name != "<Module>")
                    {
                        // The indexer assignment overwrites instead of throwing, so if two
                        // assemblies define the same full name, the one added last wins.
                        this.allTypesDefinitionsByName[type.FullName] = type;

                        foreach (var nested in type.NestedTypes)
                        {
                            typesToProcess.Enqueue(nested);
                        }
                    }
                }
            }
            catch (BadImageFormatException)
            {
            }
        }

        /// <summary>
        /// Builds this instance.
        /// </summary>
        /// <exception cref="System.AggregateException">Exception building proxy assembly</exception>
        public void Build()
        {
            // Only System.dll and System.Runtime.Serialization.dll are referenced, so generated
            // code can name only their types, core library types and the types generated in the
            // same unit.
            var provider = new CSharpCodeProvider();
            var compileUnit = this.GenerateCompileUnit();
            CompilerParameters compilerParameters = new CompilerParameters
            {
                GenerateExecutable = false,
                GenerateInMemory = true
            };
            compilerParameters.ReferencedAssemblies.Add("System.dll");
            compilerParameters.ReferencedAssemblies.Add("System.Runtime.Serialization.dll");
            CompilerResults compilerResults = provider.CompileAssemblyFromDom(compilerParameters, compileUnit);

            // Only errors fail the build; warnings alone still yield an assembly.
            if (!compilerResults.Errors.HasErrors)
            {
                this.Assembly = compilerResults.CompiledAssembly;
            }
            else
            {
                // Identical error texts are reported once, each wrapped in its own exception
                // inside the AggregateException; Assembly keeps its previous value when this
                // throws.
                var errors = compilerResults.Errors.Cast<CompilerError>().Select(x => x.ErrorText).Distinct().Select(x => new Exception(x));
                throw new AggregateException("Exception building proxy assembly", errors);
            }
        }

        /// <summary>
        /// Generates the C# code file.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="compileUnit">The compile unit.</param>
        /// <param name="csOutPath">The cs out path.</param>
        private void GenerateCSharpCode(CSharpCodeProvider provider, CodeCompileUnit compileUnit, string csOutPath)
        {
            // Writes the compile unit as C# source, replacing any existing file at csOutPath, with
            // four-space indentation.
            using (StreamWriter sourceWriter = new StreamWriter(csOutPath, false))
            {
                IndentedTextWriter textWriter = new IndentedTextWriter(sourceWriter, "    ");
                provider.GenerateCodeFromCompileUnit(compileUnit, textWriter, new CodeGeneratorOptions());
                textWriter.Close();
            }
        }

        /// <summary>
        /// Generates the compile unit.
        /// </summary>
        /// <returns>The CodeDom Compile Unit</returns>
        private CodeCompileUnit GenerateCompileUnit()
        {
            // Runs a worklist: DataContract types seed the queue, each generated type queues the
            // registered types it refers to, and interfaces are wired up once every type is known.
            var compileUnit = new CodeCompileUnit();

            var namespacesByName = new Dictionary<string, CodeNamespace>();
            // Serves both as the guard that stops a definition from being declared twice and as
            // the lookup for parent declarations and the interface pass.
            var processedTypeByDeclarationType = new Dictionary<TypeDefinition, CodeTypeDeclaration>();

            // Types without DataContract get into the unit only by being referenced from a type
            // that is already being generated.
            var filteredTypes = this.allTypesDefinitionsByName.Values.Where(type => type.CustomAttributes.Any(attr => attr.AttributeType.FullName == DATACONTRACT_FULLNAME));

            var typesToProcess = new Queue<TypeDefinition>(filteredTypes);

            while (typesToProcess.Any())
            {
                var type = typesToProcess.Dequeue();
                // A type can be queued many times, once for each type that refers to it, so later
                // copies are skipped.
                if (processedTypeByDeclarationType.ContainsKey(type))
                {
                    continue;
                }

                CodeNamespace codeNamespace;
                if (!namespacesByName.TryGetValue(type.Namespace, out codeNamespace))
                {
                    codeNamespace = new CodeNamespace(type.Namespace);
                    namespacesByName[type.Namespace] = codeNamespace;
                    compileUnit.Namespaces.Add(codeNamespace);
                }

                // References are collected per type and only those that resolve through the
                // dictionary are queued below.
                var referencedTypes = new HashSet<string>();
                var codeDomType = this.GenerateCodeDOMType(type, referencedTypes);
                // A nested declaration must be added inside its parent's declaration, not directly
                // to the namespace.
                if (type.IsNested)
                {
                    CodeTypeDeclaration parent;
                    if (processedTypeByDeclarationType.TryGetValue(type.DeclaringType, out parent))
                    {
                        parent.Members.Add(codeDomType);
                        processedTypeByDeclarationType[type] = codeDomType;
                    }
                    else
                    {
                        // The parent is queued ahead of the child, so the parent is declared
                        // first. For example, if Outer/Inner is dequeued before Outer, the queue
                        // becomes Outer then Outer/Inner, and the second attempt attaches Inner.
                        // The declaration built in this first attempt is discarded, but its
                        // references are still queued below.
                        typesToProcess.Enqueue(type.DeclaringType);
                        typesToProcess.Enqueue(type);
                    }
                }
                else
                {
                    // Top-level types go straight into their namespace and are recorded as
                    // processed.
                    codeNamespace.Types.Add(codeDomType);
                    processedTypeByDeclarationType[type] = codeDomType;
                }

                // Nested types spread their references as top-level ones do, so their member types
                // are generated too.
                foreach (var typeReferenceName in referencedTypes)
                {
                    TypeDefinition referencedType;
                    if (this.allTypesDefinitionsByName.TryGetValue(typeReferenceName, out referencedType))
                    {
                        typesToProcess.Enqueue(referencedType);
                    }
                }
            }

            // Interfaces are attached only here, after the loop, because an implementing type may
            // be processed before its interface. Each processed type whose Interfaces list has an
            // entry equal to the interface's definition gets a base-type reference to it.
            foreach (var interfaceType in processedTypeByDeclarationType.Where(x => x.Key.IsInterface))
            {
                var interfaceTypeRef = new CodeTypeReference(interfaceType.Key.FullName);
                foreach (var type in processedTypeByDeclarationType.Where(x => x.Key.Interfaces.Any(i => i == interfaceType.Key)))
                {
                    type.Value.BaseTypes.Add(interfaceTypeRef);
                }
            }

            return compileUnit;
        }

        /// <summary>
        /// Generates the code dom declaration.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="referencedTypes">The referenced types.</param>
        /// <returns>The type declaration</returns>
        private CodeTypeDeclaration GenerateCodeDOMType(TypeDefinition type, ICollection<string> referencedTypes)
        {
            // Uses the short name because the enclosing CodeNamespace or parent declaration
            // supplies the qualifier, and strips the generic arity, so Box`1 becomes Box.
            var typeDeclaration = new CodeTypeDeclaration(this.ConvertToCodeName(type, false));
            // Copies the DataContract attribute together with its named property values, if the
            // type has it.
            this.IncludeAttributeToCodeTypeMember(DATACONTRACT_FULLNAME, type, typeDeclaration);

            if (type.IsEnum)
            {
                var flagsAttribute = type.CustomAttributes.Where(a => a.AttributeType.FullName == FLAGS_FULLNAME).FirstOrDefault();
                if (flagsAttribute != null)
                {
                    this.IncludeAttributeToCodeTypeMember(FLAGS_FULLNAME, type, typeDeclaration);
                }

                typeDeclaration.IsEnum = true;

                // An enum's underlying value is stored in an instance field marked SpecialName.
                // Its type becomes the enum's base type, so a byte-backed enum stays byte-backed,
                // and the field is excluded from the enum members.
                var specialNameField = type.Fields.FirstOrDefault(f => (f.Attributes & Mono.Cecil.FieldAttributes.SpecialName) != 0);
                if (specialNameField != null)
                {
                    typeDeclaration.BaseTypes.Add(this.ConvertToCodeTypeReference(specialNameField.FieldType, referencedTypes));
                }

                // Each remaining field is a named constant, so its Constant becomes the member's
                // value, for example Red = 1.
                foreach (var field in type.Fields.Where(f => f != specialNameField))
                {
                    var codeMemberField = new CodeMemberField
                    {
                        Name = field.Name,
                        InitExpression = new CodePrimitiveExpression(field.Constant)
                    };
                    this.IncludeAttributeToCodeTypeMember(ENUMMEMBER_FULLNAME, field, codeMemberField);
                    typeDeclaration.Members.Add(codeMemberField);
                }
            }
            else
            {
                // Value types become structs; interfaces and abstract classes are marked in the
                // branches below.
                typeDeclaration.IsStruct = type.IsValueType;
                if (type.IsInterface)
                {
                    typeDeclaration.IsInterface = type.IsInterface;
                }
                else if (type.IsAbstract)
                {
                    // Replacing TypeAttributes keeps the type public while making it abstract.
                    typeDeclaration.TypeAttributes = System.Reflection.TypeAttributes.Public | System.Reflection.TypeAttributes.Abstract;
                }

                if (type.HasGenericParameters)
                {
                    foreach (var genericParameter in type.GenericParameters)
                    {
                        // Each type parameter is declared by name and receives the converted
                        // constraint types.
                        CodeTypeParameter codeParameter = new CodeTypeParameter(genericParameter.FullName);
                        typeDeclaration.TypeParameters.Add(codeParameter);
                        foreach (var constraint in genericParameter.Constraints)
                        {
                            // A struct constraint appears in metadata as a System.ValueType
                            // constraint, which C# does not accept as a written constraint, so it
                            // is left out.
                            if (constraint.FullName != "System.ValueType")
                            {
                                codeParameter.Constraints.Add(this.ConvertToCodeTypeReference(constraint, referencedTypes));
                                // The reference is recorded by its definition name, so a
                                // constraint of Base`1<System.Int32> queues Base`1.
                                referencedTypes.Add(this.GetReferenceTypeName(constraint));
                            }
                        }
                    }
                }

                var baseTypeRef = type.BaseType;
                // System.Object and System.ValueType are implicit bases, so plain classes and
                // structs get no explicit base type.
                if (baseTypeRef != null && baseTypeRef.FullName != "System.ValueType" && baseTypeRef.FullName != "System.Object")
                {
                    typeDeclaration.BaseTypes.Add(this.ConvertToCodeTypeReference(baseTypeRef, referencedTypes));
                    referencedTypes.Add(this.GetReferenceTypeName(baseTypeRef));
                }

                typeDeclaration.Members.AddRange(this.GenerateCodeDomMembers(type, referencedTypes));
            }

            return typeDeclaration;
        }

        /// <summary>
        /// Gets the full name own reference for type fullname.
        /// </summary>
        /// <param name="typeReference">The type reference.</param>
        /// <returns>Reference of generic type parameters or the own type name</returns>
        private string GetReferenceTypeName(TypeReference typeReference)
        {
            // Strips generic arguments recursively until it reaches the generic definition, whose
            // full name matches a dictionary key.
            if (typeReference.IsGenericInstance)
            {
                return this.GetReferenceTypeName(typeReference.GetElementType());
            }
            else
            {
                return typeReference.FullName;
            }
        }

        /// <summary>
        /// Determines whether the specified base type reference has data contract attribute.
        /// </summary>
        /// <param name="baseTypeRef">The base type reference.</param>
        /// <returns>
        ///   <c>true</c> if the specified base type reference has data contract attribute; otherwise, <c>false</c>.
        /// </returns>
        private bool HasDataContractAttribute(TypeReference baseTypeRef)
        {
            // Checks the generic definition for a generic instance; the dictionary indexer throws
            // KeyNotFoundException for any type that was never registered.
            if (baseTypeRef.IsGenericInstance)
            {
                return this.HasDataContractAttribute(baseTypeRef.GetElementType());
            }
            else
            {
                var baseType = this.allTypesDefinitionsByName[baseTypeRef.FullName];
                return baseType.CustomAttributes.Any(attr => attr.AttributeType.FullName == DATACONTRACT_FULLNAME);
            }
        }

        /// <summary>
        /// Generates the code dom members.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="referencedTypes">The referenced types.</param>
        /// <returns>CodeDom type member collection</returns>
        private CodeTypeMemberCollection GenerateCodeDomMembers(TypeDefinition type, ICollection<string> referencedTypes)
        {
            CodeTypeMemberCollection members = new CodeTypeMemberCollection();
            // Members are emitted in name order, not declaration order.
            var dataMembers = this.GetDataMemberPropertiesAndFields(type);

            foreach (var dataMember in dataMembers)
            {
                CodeTypeMember codeTypeMember;
                TypeReference memberTypeReference;

                // Every data field is emitted as a public field, whatever its visibility in the
                // source type.
                if (dataMember is FieldDefinition)
                {
                    memberTypeReference = (dataMember as FieldDefinition).FieldType;
                    codeTypeMember = new CodeMemberField(this.ConvertToCodeTypeReference(memberTypeReference, referencedTypes), dataMember.Name)
                    {
                        Attributes = MemberAttributes.Public
                    };
                }
                else
                {
                    PropertyDefinition propertyDefinition = dataMember as PropertyDefinition;
                    memberTypeReference = propertyDefinition.PropertyType;
                    var propertyTypeReference = this.ConvertToCodeTypeReference(memberTypeReference, referencedTypes);
                    // Whether the property is abstract or virtual is read from its getter, or from
                    // its setter when it has no getter.
                    var referenceMethod = propertyDefinition.GetMethod != null ? propertyDefinition.GetMethod : propertyDefinition.SetMethod;
                    var codeMemberProperty = new CodeMemberProperty
                    {
                        Type = propertyTypeReference,
                        Name = dataMember.Name,
                        HasGet = true,
                        HasSet = true,
                        Attributes = MemberAttributes.Public
                    };
                    // Every property gets a private backing field and both accessors, even if the
                    // original was read-only. The field name is an underscore, the property name
                    // and the current tick count, so it differs between runs.
                    var field = new CodeMemberField(propertyTypeReference, "_" + dataMember.Name + System.DateTime.Now.Ticks)
                    {
                        Attributes = MemberAttributes.Private
                    };
                    members.Add(field);
                    var fieldReference = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name);
                    codeMemberProperty.GetStatements.Add(new CodeMethodReturnStatement(fieldReference));
                    codeMemberProperty.SetStatements.Add(new CodeAssignStatement(
                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodePropertySetValueReferenceExpression()));

                    codeTypeMember = codeMemberProperty;

                    // Abstract stays abstract. A virtual accessor that reuses a base slot (not
                    // NewSlot) overrides a base property, so it becomes override. Non-virtual
                    // properties get Final, since CodeDom otherwise treats a member as virtual.
                    if (referenceMethod.IsAbstract)
                    {
                        codeTypeMember.Attributes |= MemberAttributes.Abstract;
                    }
                    else if (referenceMethod.IsVirtual)
                    {
                        if (!referenceMethod.IsNewSlot)
                        {
                            codeTypeMember.Attributes |= MemberAttributes.Override;
                        }
                    }
                    else
                    {
                        codeTypeMember.Attributes |= MemberAttributes.Final;
                    }
                }

                // Copies DataMember with its named values, such as Name or Order, so the
                // serialization contract matches the source type.
                this.IncludeAttributeToCodeTypeMember(DATAMEMBER_FULLNAME, dataMember, codeTypeMember);
                members.Add(codeTypeMember);

                // Primitive and array member types are not recorded here; array element types are
                // recorded in ConvertToCodeTypeReference. Names that are not registered, such as
                // System.String, are ignored when queuing.
                if (!memberTypeReference.IsPrimitive && !memberTypeReference.IsArray)
                {
                    referencedTypes.Add(memberTypeReference.FullName);
                }
            }

            return members;
        }

        /// <summary>
        /// Includes the attribute to code type member.
        /// </summary>
        /// <typeparam name="T">Generic type than implements ICustomAttributeProvider</typeparam>
        /// <param name="attributeFullName">Full name of the attribute.</param>
        /// <param name="fromType">From type.</param>
        /// <param name="codeTypeMember">The code type member.</param>
        private void IncludeAttributeToCodeTypeMember<T>(string attributeFullName, T fromType, CodeTypeMember codeTypeMember) where T : Mono.Cecil.ICustomAttributeProvider
        {
            // Only the first matching attribute is copied, and only its named properties;
            // constructor arguments are not carried over.
            var attribute = fromType.CustomAttributes.FirstOrDefault(attr => attr.AttributeType.FullName == attributeFullName);
            if (attribute != null)
            {
                CodeAttributeDeclaration attributeDeclaration = new CodeAttributeDeclaration(attributeFullName);
                foreach (var item in attribute.Properties)
                {
                    // Each named value is emitted as a literal, so it must be a type that
                    // CodePrimitiveExpression can write.
                    CodeAttributeArgument codeAttributeArgument = new CodeAttributeArgument(item.Name, new CodePrimitiveExpression(item.Argument.Value));
                    attributeDeclaration.Arguments.Add(codeAttributeArgument);
                }

                codeTypeMember.CustomAttributes.Add(attributeDeclaration);
            }
        }

        /// <summary>
        /// Converts to code type reference.
        /// </summary>
        /// <param name="memberTypeReference">The member type reference.</param>
        /// <param name="referencedTypes">The referenced types.</param>
        /// <returns>The type reference</returns>
        private CodeTypeReference ConvertToCodeTypeReference(TypeReference memberTypeReference, ICollection<string> referencedTypes)
        {
            CodeTypeReference codeTypeReference;

            // Arrays keep their rank, so int[,] becomes a rank-2 reference to int, and the element
            // type's full name is recorded.
            if (memberTypeReference.IsArray)
            {
                ArrayType arrayType = (ArrayType)memberTypeReference;
                codeTypeReference = new CodeTypeReference(this.ConvertToCodeTypeReference(arrayType.ElementType, referencedTypes), arrayType.Rank);
                referencedTypes.Add(arrayType.ElementType.FullName);
            }
            else if (memberTypeReference.IsGenericInstance)
            {
                GenericInstanceType genericInstanceType = (GenericInstanceType)memberTypeReference;
                // The generic type is named without its arity, and each argument is converted
                // recursively, so List`1<Game.Item> becomes List<Game.Item>.
                codeTypeReference = new CodeTypeReference(this.ConvertToCodeName(genericInstanceType.ElementType));

                foreach (var genericArgument in genericInstanceType.GenericArguments)
                {
                    var genericCodeArgument = this.ConvertToCodeTypeReference(genericArgument, referencedTypes);
                    codeTypeReference.TypeArguments.Add(genericCodeArgument);
                    // Arguments are recorded only when the generic type itself is not nested.
                    if (!memberTypeReference.IsNested)
                    {
                        referencedTypes.Add(genericArgument.FullName);
                    }
                }
            }
            else
            {
                // Non-generic, non-array types are referenced by their full name, with nested
                // separators converted.
                codeTypeReference = new CodeTypeReference(this.ConvertToCodeName(memberTypeReference));
            }

            return codeTypeReference;
        }

        /// <summary>
        /// Converts to code member name.
        /// </summary>
        /// <param name="memberTypeReference">The member type reference.</param>
        /// <param name="fullname">if set to <c>true</c> [fullname].</param>
        /// <returns>The code name</returns>
        private string ConvertToCodeName(TypeReference memberTypeReference, bool fullname = true)
        {
            // Example: Game.Outer/Inner becomes Game.Outer.Inner, and Game.Box`1 becomes Game.Box.
            // The fullname argument set to false keeps only the simple name.
            string codeName = fullname ? memberTypeReference.FullName : memberTypeReference.Name;

            if (memberTypeReference.IsNested)
            {
                codeName = codeName.Replace('/', '.');
            }

            if (memberTypeReference.HasGenericParameters)
            {
                // Cuts at the first backtick, which is present whenever the type declares generic
                // parameters.
                codeName = codeName.Substring(0, codeName.IndexOf('`'));
            }

            return codeName;
        }

        /// <summary>
        /// Gets the data member properties and fields.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>Array of MemberInfo</returns>
        private IMemberDefinition[] GetDataMemberPropertiesAndFields(TypeDefinition type)
        {
            // Fields and properties are merged into one list, kept only when they carry
            // DataMember, and sorted by name.
            return
                type.Fields.Cast<IMemberDefinition>().Concat(type.Properties)
                .Where(member => member.CustomAttributes.Any(attr => attr.AttributeType.FullName == DATAMEMBER_FULLNAME))
                .OrderBy(x => x.Name)
                .ToArray();
        }
    }
}
