/*
 * Layer kinds in a glass product: lite, insulating spacer, interlayer.
 */
namespace FendeVio.Models {
    public enum GlassProductLayerType {
        Lite,
        InsulatingSpacer,
        Interlayer
    }

}
