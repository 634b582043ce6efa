/*
 * Glass product layer typed as "LaminatingLayer", whose DeepCopy rebuilds the layer from Thickness
 * and Description.
 */
namespace FendeVio.Models;

public class LaminatingLayer : GlassProductLayer
{
    public const string LayerTypeName = nameof(LaminatingLayer);

    public LaminatingLayer(double thickness) : base(thickness, LayerTypeName)
    {

    }

    public LaminatingLayer() : base(LayerTypeName)
    {

    }

    public override GlassProductLayer DeepCopy()
    {
        return new LaminatingLayer(Thickness)
        {
            Description = Description,
        };
    }
}
