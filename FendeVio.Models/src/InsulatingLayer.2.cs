/*
 * Glass layer subtype that passes its fixed type name to the base.
 */
namespace FendeVio.Models;

public class InsulatingLayer : GlassProductLayer
{
    public const string LayerTypeName = "InsulatingLayer";

    public InsulatingLayer(double thickness) : base(thickness, LayerTypeName) { }

    public InsulatingLayer() : base(LayerTypeName) { }


    /// <summary>
    /// The copy keeps thickness and description; LayerType is set back to the type name.
    /// </summary>
    public override GlassProductLayer DeepCopy()
    {
        return new InsulatingLayer(Thickness)
        {
            Description = Description
        };
    }
}
