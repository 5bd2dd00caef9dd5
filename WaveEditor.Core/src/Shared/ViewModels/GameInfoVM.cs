/*
 * Exposes the project's game info file as a FileVM over GameInfoModel and runs Save at
 * construction when the file is missing. Load reads the file either in full or with its Services
 * dictionary entries stripped from the XML first, then installs the model as
 * Game.Current.GameInfo. Delete and MoveTo always throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.ViewModels;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Settings;

namespace WaveEditor.Core.Shared.ViewModels
{
    public class GameInfoVM : FileVM<GameInfoModel>
    {
        public GameSettings Settings
        {
            get { return this.model.GameSettings; }
        }

        public GameInfoVM(string path)
            : base(new GameInfoModel())
        {
            this.FullPath = FileUtils.ToForwardSlash(path);
            this.Name = Path.GetFileNameWithoutExtension(this.FullPath);

            if (!File.Exists(path))
            {
                // Only a missing path triggers Save, and at this point the model is the freshly
                // constructed default GameInfoModel.
                this.Save();
            }
        }

        /// <summary>
        /// Carga un archivo asociado a este objeto.
        /// </summary>
        /// <param name="loadServices">Indica si carga el fichero con la lista de servicios</param>
        public void Load(bool loadServices)
        {
            var missingService = false;

            if (loadServices)
            {
                using (var fs = new FileStream(this.FullPath, FileMode.Open))
                {
                    this.Model = WaveEditor.Core.WaveEditorServices.SerializationService.Deserialize<GameInfoModel>(fs);
                }

                // Only the full load sets this flag; its CheckConsistency result decides whether
                // the model is saved back after loading.
                missingService = this.model.CheckConsistency();
            }
            else
            {
                // The XML is pruned before deserializing, so the serializer never sees Services
                // entries; the pruned document goes to memory and is rewound to position 0, since
                // reading from the stream's end would find no data.
                XDocument gameDocument = XDocument.Load(this.FullPath);
                this.RemoveSetting(gameDocument.Root, "Services");

                using (MemoryStream readerMemory = new MemoryStream())
                {
                    gameDocument.Save(readerMemory);
                    readerMemory.Seek(0, SeekOrigin.Begin);
                    this.Model = WaveEditor.Core.WaveEditorServices.SerializationService.Deserialize<GameInfoModel>(readerMemory);
                }
            }

            // Both branches replace the global game info before any save.
            Game.Current.GameInfo = this.model;

            if (missingService)
            {
                this.Save();
            }
        }

        /// <summary>
        /// Walks the tree and removes every dictionary entry with the given key; it does not stop
        /// at the first match.
        /// </summary>
        private void RemoveSetting(XElement node, string key)
        {
            if (node.Name.LocalName == "KeyValueOfstringanyType")
            {
                // A matching entry is found by its Key child in the data-contract Arrays
                // namespace; an entry with another key is left in place, and its value is not
                // searched.
                if (node.Element(XName.Get("Key", "http://schemas.microsoft.com/2003/10/Serialization/Arrays"))?.Value == key)
                {
                    node.Remove();
                }
            }
            else
            {
                foreach (var item in node.Elements())
                {
                    this.RemoveSetting(item, key);
                }
            }
        }

        public override void Delete()
        {
            throw new NotSupportedException();
        }

        public override void MoveTo(AssetFolderVM newParentFolder)
        {
            throw new NotSupportedException();
        }
    }
}
