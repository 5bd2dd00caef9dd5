/*
 * Converts between entities and slash-style path strings, both absolute (root name first) and
 * relative to a source entity, and resolves such paths back to entities. The relative builders
 * share one scheme: collect each entity's ancestor chain from leaf to root, emit one parent step
 * for each source ancestor that is not in the target's chain, then append the target's names below
 * the first shared ancestor. EntityFromPath reads the strings those builders produce, including a
 * leading separator, which it resolves from the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WaveEngine.Common;

namespace WaveEngine.Framework.Helpers
{
    /// <summary>
    /// Entity path helper
    /// </summary>
    public class EntityPathHelper
    {
        /// <summary>
        /// Gets the full path from an entity
        /// </summary>
        /// <param name="entity">Source entity</param>
        /// <returns>
        /// Entity path
        /// </returns>
        public static string PathFromEntity(Entity entity)
        {
            // Names are inserted at the front while walking up, so the result reads root first;
            // for root R, child C and entity E it is "R", separator, "C", separator, "E". A null
            // entity gives an empty string.
            StringBuilder builder = new System.Text.StringBuilder();
            Entity parent = entity;
            while (parent != null)
            {
                builder.Insert(0, parent.Name);

                // Only non-root entities get a leading separator, so the finished path never
                // starts with one.
                if (parent.Parent != null)
                {
                    builder.Insert(0, Entity.PathSeparatorChar);
                }

                parent = parent.Parent;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Entity path relative from entity
        /// </summary>
        /// <param name="target">Target entity</param>
        /// <param name="source">Source entity</param>
        /// <returns>
        /// Entity path relative from entity
        /// </returns>
        public static string RelativePathFromEntity(Entity target, Entity source)
        {
            if (target.Scene != source.Scene)
            {
                throw new ArgumentException("target and source entities must be on the same scene");
            }

            // The scene check runs first, so differing scenes throw even when the entities are the
            // same.
            if (target == source)
            {
                return Entity.PathSelf;
            }

            // Both lists hold the entity at index 0 and its root at the last index.
            List<Entity> breadcrumbs1 = BreadcrumbsFromEntity(target);
            List<Entity> breadcrumbs2 = BreadcrumbsFromEntity(source);

            // check for different roots
            if (breadcrumbs1[breadcrumbs1.Count - 1] != breadcrumbs2[breadcrumbs2.Count - 1])
            {
                // With no common root a relative path cannot exist, so the absolute path of the
                // target is returned.
                return EntityPathHelper.PathFromEntity(target);
            }

            Entity sharedParent = null;
            var builder = new StringBuilder();

            // Walks from the source upward. Example: target A/B/C and source A/D give target list
            // [C,B,A] and source list [D,A]. D is not shared, so one parent step is written, and A
            // becomes the shared parent.
            foreach (var breadcrumb in breadcrumbs2)
            {
                if (breadcrumbs1.Contains(breadcrumb))
                {
                    sharedParent = breadcrumb;
                    break;
                }

                if (builder.Length > 0)
                {
                    builder.Append(Entity.PathSeparatorChar);
                }

                builder.Append(Entity.PathParent);
            }

            // Appends the target's names below the shared parent, from nearest to deepest; in the
            // example, index 2 minus 1 yields B, then C. When the source is itself an ancestor, no
            // parent step is written and the result starts with a separator.
            for (var i = breadcrumbs1.IndexOf(sharedParent) - 1; i >= 0; i--)
            {
                builder.Append(Entity.PathSeparatorChar);
                builder.Append(breadcrumbs1[i].Name);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Entity path relative from entity
        /// </summary>
        /// <param name="target">Target entity path</param>
        /// <param name="source">Source entity path</param>
        /// <returns>
        /// Entity path relative from entity
        /// </returns>
        public static string RelativePathFromEntityPath(string target, string source)
        {
            if (target == source)
            {
                return Entity.PathSelf;
            }

            // Splitting a root-first path gives the root at index 0, which is why roots are
            // compared there.
            var breadcrumbs1 = target.Split(Entity.PathSeparatorChar).ToList();
            var breadcrumbs2 = source.Split(Entity.PathSeparatorChar).ToList();

            // check for different roots
            if (breadcrumbs1[0] != breadcrumbs2[0])
            {
                return target;
            }

            return EntityPathHelper.RelativePathFromEntityPath(breadcrumbs1, breadcrumbs2);
        }

        /// <summary>
        /// Entity path relative from entity
        /// </summary>
        /// <param name="targetBreadcrumbs">Target entity path breadcrumbs</param>
        /// <param name="sourceBreadcrumbs">Source entity path breadcrumbs</param>
        /// <returns>
        /// Entity path relative from entity
        /// </returns>
        public static string RelativePathFromEntityPath(List<string> targetBreadcrumbs, List<string> sourceBreadcrumbs)
        {
            // Both lists are reversed to leaf-first order to reuse the same algorithm, and
            // reversed back before returning, so the caller's lists look unchanged afterwards.
            targetBreadcrumbs.Reverse();
            sourceBreadcrumbs.Reverse();

            // find shared parent
            string sharedParent = null;
            var builder = new StringBuilder();

            foreach (var breadcrumb in sourceBreadcrumbs)
            {
                if (targetBreadcrumbs.Contains(breadcrumb))
                {
                    sharedParent = breadcrumb;
                    break;
                }

                if (builder.Length > 0)
                {
                    builder.Append(Entity.PathSeparatorChar);
                }

                builder.Append(Entity.PathParent);
            }

            for (var i = targetBreadcrumbs.IndexOf(sharedParent) - 1; i >= 0; i--)
            {
                builder.Append(Entity.PathSeparatorChar);
                builder.Append(targetBreadcrumbs[i]);
            }

            targetBreadcrumbs.Reverse();
            sourceBreadcrumbs.Reverse();

            return builder.ToString();
        }

        /// <summary>
        /// Builds a ordered list of all the entities from the scene implicitly created by chaining from entity up to its root
        /// </summary>
        /// <param name="entity">Source entity</param>
        /// <returns>List of entities</returns>
        static List<Entity> BreadcrumbsFromEntity(Entity entity)
        {
            // The list always has at least one element, the entity itself.
            List<Entity> breadcrumbs = new List<Entity>();

            while (true)
            {
                breadcrumbs.Add(entity);

                if (entity.Parent == null)
                {
                    break;
                }

                entity = entity.Parent;
            }

            return breadcrumbs;
        }

        /// <summary>
        /// Finds entity from path
        /// </summary>
        /// <param name="path">Entity path</param>
        /// <param name="source">Source entity</param>
        /// <param name="entityManager">The entity manager</param>
        /// <returns>
        /// Entity
        /// </returns>
        internal static Entity EntityFromPath(string path, Entity source, Managers.EntityManager entityManager)
        {
            // Split always returns at least one element, so the first breadcrumb is never null
            // here.
            string[] breadcrumbs = path.Split(Entity.PathSeparatorChar);
            Entity parent = source;
            string firstBreadcrumb = breadcrumbs.Length > 0 ? breadcrumbs[0] : null;
            // An empty first breadcrumb, meaning the path starts with a separator, is resolved
            // relative to the source, matching relative paths such as "/B" built above.
            if (firstBreadcrumb == string.Empty)
            {
                breadcrumbs[0] = Entity.PathSelf;
            }
            else if (!firstBreadcrumb.Equals(Entity.PathParent) && !firstBreadcrumb.Equals(Entity.PathSelf))
            {
                // Any other first name makes the path absolute: with no current entity, the loop
                // looks that name up through the entity manager as a top-level entity.
                parent = null;
            }

            for (int i = 0; i < breadcrumbs.Length; ++i)
            {
                string breadcrumb = breadcrumbs[i];
                if (breadcrumb == Entity.PathSelf)
                {
                    if (parent == null)
                    {
                        return null;
                    }
                }
                else if (breadcrumb == Entity.PathParent)
                {
                    // Moving up from a root sets the current entity to null, so a following name
                    // is looked up as a top-level entity rather than failing.
                    if (parent == null)
                    {
                        return null;
                    }

                    parent = parent.Parent;
                }
                else if (parent == null)
                {
                    // Without an entity manager, or with an empty name, an absolute lookup cannot
                    // proceed and the result is null.
                    if (entityManager != null && !string.IsNullOrEmpty(breadcrumb))
                    {
                        parent = entityManager.Find(breadcrumb, null);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // A name that is not found at any step aborts the whole lookup with null,
                    // rather than returning a partial match.
                    Entity child = parent.FindChild(breadcrumb, false);

                    if (child != null)
                    {
                        parent = child;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return parent;
        }
    }
}
