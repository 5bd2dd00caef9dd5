/*
 * Walks the entity trees of a scene or prefab breadth-first, and for each prefab instance entity
 * it copies that instance's recorded property overrides onto the matching entity of the referenced
 * prefab. Convert finds a prefab factory by path suffix and locates the target entity through
 * FindChildByRelativePath. It writes each override through SetMemberByPath, which picks a
 * component by type name and index and asks GetMemberFromComponent for a field or property whose
 * type accepts the value. Afterwards the instance's override list is cleared, a type#index key for
 * each changed component goes into RemovedComponents, and the same components are added to
 * AdditionalComponents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WaveEngine.Common.Helpers;

namespace WaveEditor.ProtoExporter
{
    public class PrefabConverter
    {
        /// <summary>
        /// Keys are file paths that Convert matches by suffix after turning backslashes into
        /// forward slashes; values are factories invoked once per converted instance.
        /// </summary>
        private Dictionary<string, Func<object>> prefabModels;
        private List<Type> types;

        public PrefabConverter(Dictionary<string, Func<object>> prefabModels, List<Type> types)
        {
            this.prefabModels = prefabModels;
            this.types = types;
        }

        public void ConvertPrefab(dynamic prefab)
        {
            this.ConvertInternal(prefab.EntityModel);
        }

        public void ConvertScene(dynamic scene)
        {
            // The scene's entity list is materialized into an array so it can feed the params
            // parameter of ConvertInternal.
            this.ConvertInternal((scene.Entities as IList).Cast<dynamic>().ToArray());
        }

        private void ConvertInternal(params dynamic[] entities)
        {
            Queue<dynamic> queue = new Queue<dynamic>();

            foreach (var entity in entities)
            {
                queue.Enqueue(entity);
            }

            // Children of every entity, prefab instances included, are queued too, so instances
            // nested at any depth are converted.
            while (queue.Count > 0)
            {
                var entityModel = queue.Dequeue();

                // The type is matched by its simple name only, so any class with this name in any
                // namespace counts as a prefab instance.
                if (entityModel.GetType().Name == "PrefabInstanceModel")
                {
                    this.Convert(entityModel);
                }

                if (entityModel.SerializeChildrens != null)
                {
                    foreach (var child in entityModel.SerializeChildrens)
                    {
                        queue.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// The first dot-separated crumb must equal the root's own name, and each later crumb picks
        /// the first child with that name; "Root.Arm.Hand" needs a root named Root, then its child
        /// Arm, then Arm's child Hand. A null or empty path returns the root, and any mismatch
        /// returns null.
        /// </summary>
        public dynamic FindChildByRelativePath(dynamic entityModel, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return entityModel;
            }

            string[] crumbs = relativePath.Split('.');
            dynamic result = null;
            foreach (string crumb in crumbs)
            {
                if (result == null)
                {
                    if (entityModel.name == crumb)
                    {
                        result = entityModel;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    if (result.SerializeChildrens == null)
                    {
                        return null;
                    }

                    // With duplicate child names, only the first match can be reached.
                    result = (result.SerializeChildrens as IList).Cast<dynamic>().Where(c => c.name == crumb).FirstOrDefault();
                    if (result == null)
                    {
                        return null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Convert one prefab instance entity.
        /// modifiedProperties is a array of Key and Value, Key is string,Value is object.
        /// </summary>
        /// <param name="prefabInstance">prefabInstance, whose type name must be "PrefabInstanceModel"</param>
        public void Convert(dynamic prefabInstance)
        {
            // With several matching keys, the first in dictionary enumeration order wins. Key
            // "Assets\Prefabs\Car.prefab" becomes "Assets/Prefabs/Car.prefab" and matches a
            // PrefabPath of "Prefabs/Car.prefab"; PrefabPath itself is not normalized.
            var prefabModelFunc = prefabModels.Where(x => x.Key.Replace("\\", "/").EndsWith(prefabInstance.PrefabPath)).Select(x => x.Value).FirstOrDefault();
            if (prefabModelFunc == null)
            {
                throw new InvalidOperationException("Prefab path invalid. " + prefabInstance.PrefabPath);
            }

            dynamic prefab = prefabModelFunc();
            dynamic sourceEntityModel = this.FindChildByRelativePath(prefab.EntityModel, prefabInstance.PrefabElem);
            // An element missing from the prefab ends conversion silently, leaving the instance's
            // overrides and component lists untouched.
            if (sourceEntityModel == null)
            {
                return;
            }

            // A set, so a component changed by several overrides is recorded once.
            HashSet<dynamic> dirtyComponents = new HashSet<dynamic>();
            foreach (dynamic modifiedProperty in prefabInstance.modifiedProperties)
            {
                // Overrides that fail to apply are simply dropped, because the whole list is
                // cleared below.
                if (this.SetMemberByPath(modifiedProperty.Key, modifiedProperty.Value, sourceEntityModel.SerializeComponents, out dynamic component))
                {
                    dirtyComponents.Add(component);
                }
            }

            // Reset prefab properties in scene instances
            prefabInstance.modifiedProperties.Clear();
            foreach (var component in dirtyComponents)
            {
                Type type = component.GetType();
                // The key uses the component's index among the components of its type.
                int index = (sourceEntityModel.SerializeComponents as IList).Cast<dynamic>().Where(c => c.GetType().FullName == type.FullName).ToList().IndexOf((object)component);
                // For example, the second component of type MyNs.Light gives the key
                // "MyNs.Light#1".
                string key = string.Format("{0}#{1}", type.FullName, index);
                prefabInstance.RemovedComponents.Add(key);
            }

            foreach (var component in dirtyComponents)
            {
                prefabInstance.AdditionalComponents.Add(component);
            }
        }

        /// <summary>
        /// Accepts "Type#member", which means index 0, or "Type#index#member";
        /// "MyNs.Light#1#Intensity" targets Intensity on the second component whose full type name
        /// is MyNs.Light. Any other segment count returns false.
        /// </summary>
        public bool SetMemberByPath(string propertyPath, dynamic value, dynamic components, out dynamic component)
        {
            string componentName;
            component = null;
            var path = propertyPath.Split('#');
            int index;
            string memberPath;
            if (path.Length == 2)
            {
                componentName = path[0];
                memberPath = path[1];
                index = 0;
            }
            else if (path.Length == 3)
            {
                componentName = path[0];
                // A non-numeric index fails to parse and leaves index at 0, so the first component
                // of that type is used.
                int.TryParse(path[1], out index);
                memberPath = path[2];
            }
            else
            {
                return false;
            }

            var sameTypeComponents = (components as IList).Cast<dynamic>().Where(c => c.GetType().FullName == componentName).ToList();
            // A negative or out-of-range index leaves component null, so the method returns false.
            if (sameTypeComponents.Count > index && index >= 0)
            {
                component = sameTypeComponents[index];
            }

            if (component != null)
            {
                MemberInfo member = GetMemberFromComponent(value, memberPath, component);
                if (member != null)
                {
                    try
                    {
                        // Any exception thrown by SetValue makes the method return false, though
                        // component has already been set.
                        if (member is FieldInfo)
                        {
                            ((FieldInfo)member).SetValue(component, value);
                        }
                        else if (member is PropertyInfo)
                        {
                            ((PropertyInfo)member).SetValue(component, value);
                        }

                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first member with this name whose type can hold the value. A non-null value
        /// must be castable from its runtime type, and a null value skips value-type members. A
        /// rejected member does not stop the search, so a later member with the same name can still
        /// match.
        /// </summary>
        private static MemberInfo GetMemberFromComponent(object value, string memberName, object component)
        {
            IEnumerable<MemberInfo> members = component.GetType().GetTypeInfo().GetAllMembers();
            foreach (var member in members)
            {
                if (member.Name == memberName)
                {
                    Type memberType = null;
                    if (member is FieldInfo)
                    {
                        memberType = ((FieldInfo)member).FieldType;
                    }
                    else if (member is PropertyInfo)
                    {
                        memberType = ((PropertyInfo)member).PropertyType;
                    }

                    if (memberType != null)
                    {
                        if (value != null)
                        {
                            if (!ReflectionHelper.IsCastableFrom(memberType, value.GetType()))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // value is null
                            if (ReflectionHelper.IsValueType(memberType))
                            {
                                continue;
                            }
                        }

                        return member;
                    }
                }
            }

            return null;
        }
    }
}
