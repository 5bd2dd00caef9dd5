/*
 * Gives every input item a LogicalName metadata value and returns the items keyed by that name,
 * for use in a bundle. An item that already has a LogicalName keeps it. Otherwise the name is
 * taken from its path, starting at the last folder called ContentPrefix. Names are compared
 * ignoring case, and each name appears once in the output.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Debug = System.Diagnostics.Debug;

namespace WaveEngine.Targets.Tasks
{
    public class AddWPKToBundle : Task
    {
         [Required]
        public ITaskItem[] InputItems { get; set; }

        [Required]
        public String ProjectDir { get; set;  }

        [Required]
        public String ContentPrefix { get; set; }

        [Output]
        public ITaskItem[] ItemsWithLogicalNames { get; set;  }

        public override bool Execute()
        {
            Log.LogMessage(MessageImportance.High, "Inputs AddWPKToBundle Task: " + this.InputItems);

            // Keys ignore case, so "Content/A.wpk" and "content/a.wpk" count as the same name.
            Dictionary<string, ITaskItem> outputs = new Dictionary<string, ITaskItem>(StringComparer.OrdinalIgnoreCase);
            foreach (ITaskItem item in this.InputItems)
            {                
                string logicalName = item.GetMetadata("LogicalName");
                if (string.IsNullOrEmpty(logicalName))
                {
                    // Calculate the Logical Name using the position of the ContentPrefix
                    string absolutePath = item.ItemSpec.Replace('\\', '/');
                    // The name keeps the path from the last folder named ContentPrefix onward, so
                    // "C:\MyContentBuild\Content\a.wpk" with prefix "Content" becomes
                    // "Content/a.wpk"; a path without that folder gives -1 and Substring throws.
                    string relativeFolder = absolutePath.Substring(("/" + absolutePath).LastIndexOf("/" + ContentPrefix + "/"));
                    
                    // When two paths give the same computed name, only the first item keeps it;
                    // later ones are left out of the output without a message.
                    if (!outputs.ContainsKey(relativeFolder))
                    {
                       
                        item.SetMetadata("LogicalName", relativeFolder);
                        Log.LogMessage(MessageImportance.High, "ItemSpec: " + item.ItemSpec + " LogicalName: " + relativeFolder);
                        outputs.Add(relativeFolder, item);
                    }                    
                }
                else
                {
                    Log.LogMessage(MessageImportance.High, "ItemSpec: " + item.ItemSpec + " LogicalName: " + logicalName);
                    // Add throws ArgumentException when this name, ignoring case, is already
                    // present, including one computed for an earlier item.
                    outputs.Add(logicalName, item);
                }
            }

            this.ItemsWithLogicalNames = outputs.Values.ToArray();

            return !this.Log.HasLoggedErrors;
        }        
    }
}
