/*
 * Declares an interface that asks nothing of the types that implement it.
 */
namespace LandeTra.Models {
    public interface IProductVersion {
    }
}
