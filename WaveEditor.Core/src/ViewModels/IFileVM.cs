namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// Anything with an editable display name.
    /// </summary>
    public interface INamedItem
    {
        string Name { get; set; }
    }

    /// <summary>
    /// Base class of all type of file
    /// </summary>
    public interface IFileVM : INamedItem
    {
        /// <summary>
        /// Gets or sets the filename with extension
        /// </summary>
        new string Name { get; set; }

        /// <summary>
        /// Gets or sets the filename without extension
        /// </summary>
        string NameWithoutExtension { get; set; }

        /// <summary>
        /// Gets or sets the Id of file
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Gets the extension of file
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Gets or sets the WPF TreeViewItem DirtyPath property.
        /// </summary>
        bool DirtyPath { get; set; }

        /// <summary>
        /// Gets the full path of the current file
        /// </summary>
        string FullPath { get; }

        /// <summary>
        /// Gets the value that specify a relative path for the current file. 
        /// It doesn't include the filename.
        /// </summary>
        string RelativePath { get; }

        /// <summary>
        /// Moves the file under another folder; FullPath and RelativePath are expected to follow
        /// the new parent.
        /// </summary>
        void MoveTo(AssetFolderVM newParentFolder);
    }
}
