/*
 * Message carrying a list of entity paths to select, with two derived read-only views: the last
 * path and the final segment of each path. One constructor takes a whole list and the other wraps
 * a single path.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEngine.Framework;

namespace WaveEditor.Core.Messages
{
    using System.Collections.Generic;
    using WaveEditor.Core.ViewModels;

    public class SelectEntityMessage : IMessage
    {
        public List<string> EntityPaths;

        /// <summary>
        /// Builds a new list on every read by cutting each path after its last
        /// Entity.PathSeparatorChar, so a path made of parent, separator, child yields child; a
        /// path without any separator is kept whole.
        /// </summary>
        public List<string> EntityNames
        {
            get
            {
                List<string> names = new List<string>();

                foreach (string path in this.EntityPaths)
                {
                    // Null and empty paths are skipped, so the result can be shorter than
                    // EntityPaths.
                    if (!string.IsNullOrEmpty(path))
                    {
                        if (path.LastIndexOf(Entity.PathSeparatorChar) > -1)
                        {
                            names.Add(path.Substring(path.LastIndexOf(Entity.PathSeparatorChar) + 1));
                        }
                        else
                        {
                            names.Add(path);
                        }
                    }
                }

                return names;
            }
        }

        public string LastEntityPath
        {
            get
            {
                // An empty list gives null instead of throwing an index error.
                if (this.EntityPaths.Count > 0)
                {
                    return this.EntityPaths[this.EntityPaths.Count - 1];
                }

                return null;
            }
        }

        public SelectEntityMessage(List<string> entityPaths)
        {
            this.EntityPaths = entityPaths;
        }

        /// <summary>
        /// Wraps a single path in a new one-element list; a null path is still added as an entry.
        /// </summary>
        public SelectEntityMessage(string entityPath)
        {
            this.EntityPaths = new List<string>();
            this.EntityPaths.Add(entityPath);
        }
    }
}
