/*
 * An empty interface: FileInfo implements it, and the tests pass other implementations to AddFile.
 */
namespace LandeTra.Models {
    public interface IFileInfo {
    }
}
