/*
 * Declares two named choices, Screen and Region, backed by values 0 and 1.
 */
namespace LandeTra.Forms {
    public enum GrabType {
        Screen,
        Region
    }
}
