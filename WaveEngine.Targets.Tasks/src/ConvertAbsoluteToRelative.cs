using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;

namespace WaveEngine.Targets.Tasks
{
    /// <summary>
    /// Cuts each path in a semicolon list down to the part starting at the folder RelativeFolder.
    /// </summary>
    public class ConvertAbsoluteToRelative : Task
    {
        private string inputs;
        private string outputs;
        private string relativeFolder;

         [Required]        
        public string Inputs
        {
            get
            {
                return this.inputs;
            }
            set
            {
                this.inputs = value;
            }
        }

        [Required]
        public string RelativeFolder
        {
            get
            {
                return this.relativeFolder;
            }
            set
            {
                this.relativeFolder = value;
            }
        }

        [Output]
        public string Outputs
        {
            get
            {
                return this.outputs;
            }
            set
            {
                this.outputs = value;
            }
        }

        public override bool Execute()
        {
            Log.LogMessage(MessageImportance.High, "Inputs ConvertAbsoluteToRelative Task: " + this.inputs);

            string[] items = this.inputs.Split(';');
            string results = string.Empty;
            foreach (var item in items)
            {
                // Each entry is cut at the last folder named RelativeFolder and gets a trailing
                // ";", so the output always ends with one; an empty entry or one without that
                // folder makes Substring throw.
                results += item.Substring(("/" + item.Replace('\\', '/')).LastIndexOf("/" + this.RelativeFolder + "/")) + ";";

            }

            this.Outputs = results;

            // Always reports success; a failure shows up only as a thrown exception.
            return true;
        }    
    }
}
