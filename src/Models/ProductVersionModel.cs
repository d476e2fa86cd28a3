/*
 * Describes a product release and its files for XML serialization under the root element
 * VersionModel. The files live in FilesList, which the serializer writes, while Files and
 * FileCount are derived from it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LandeTra.Models {
    [XmlRoot("VersionModel")]
    public class ProductVersionModel : IProductVersion {
        // Основные данные о продукте и версии
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string ReleaseDate { get; set; }
        /// <summary>
        /// Has no setter, so XmlSerializer does not write it; it reads 0 while FilesList is null.
        /// </summary>
        public int FileCount { get { return FilesList?.Count ?? 0; } }
        public string UpdateType { get; set; }
        public string ServerLocationFolder { get; set; }
        /// <summary>
        /// Returns a new list on each call, so adding to it leaves FilesList unchanged; use AddFile
        /// instead.
        /// </summary>
        [XmlIgnore]
        public List<IFileInfo> Files {
            get {
                var temp = new List<IFileInfo>();
                if (FilesList != null) {
                    temp.AddRange(FilesList);
                }
                return temp;
            }
        }
        [XmlArray]
        public List<FileInfo> FilesList { get; set; }
        [XmlIgnore]
        public string FileData { get; set; }
        public void AddFile(IFileInfo fileInfo) {
            if (FilesList == null) {
                FilesList = new List<FileInfo>();
            }

            // Only a FileInfo can be serialized; any other IFileInfo fails here with an
            // InvalidCastException.
            FilesList.Add((FileInfo)fileInfo);
        }
    }
}
