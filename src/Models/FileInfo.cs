namespace LandeTra.Models {
    /// <summary>
    /// A file of a product version, as ProductVersionModel.FilesList writes and reads it.
    /// </summary>
    public class FileInfo : IFileInfo {
    }
}
