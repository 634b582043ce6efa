// ReSharper disable StringLiteralTypo

namespace FendeVio.Models
{
    public class InsulatingLayer : GlassProductLayer
    {
        public const string LayerTypeName = "InsulatingLayer";

        /// <summary>
        /// A negative thickness throws from the base constructor.
        /// </summary>
        public InsulatingLayer(double thickness) : base(thickness, LayerTypeName)
        {
        }

        public InsulatingLayer() : base(LayerTypeName)
        {
        }

        /// <summary>
        /// Copies thickness and description; the layer type comes from the constructor as
        /// LayerTypeName.
        /// </summary>
        public override GlassProductLayer DeepCopy() => new InsulatingLayer(this.Thickness) { Description = this.Description };
    }
}
