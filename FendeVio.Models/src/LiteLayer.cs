/*
 * A glass layer tagged with the type name "LiteLayer"; DeepCopy rebuilds it from its thickness and
 * description.
 */
namespace FendeVio.Models
{
public class LiteLayer : GlassProductLayer
{
	public const string LayerTypeName = "LiteLayer";

	public LiteLayer(double thickness) : base(thickness, LayerTypeName)
	{
	}

	public LiteLayer() : base(LayerTypeName)
	{
	}

	public override GlassProductLayer DeepCopy()
	{
		return new LiteLayer(Thickness)
		{
			Description = Description
		};
	}
}
}
