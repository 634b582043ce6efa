/*
 * Abstract base for the layers of a glass product, stored in MongoDB under a root discriminator so
 * each stored layer reads back as its lite, laminating or insulating subclass; each subclass
 * supplies its own DeepCopy.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

// ReSharper disable StringLiteralTypo

namespace FendeVio.Models
{
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(LiteLayer), typeof(LaminatingLayer), typeof(InsulatingLayer))]
    public abstract class GlassProductLayer
    {
        public abstract GlassProductLayer DeepCopy();

        protected GlassProductLayer(double thickness, string layerType)
        {
            // Zero is accepted; only a negative thickness is rejected, and it is rejected before
            // any property is set.
            if (thickness < 0)
                throw new ArgumentException("Thickness must be greater than 0.", nameof(thickness));
            if (layerType == null)
                throw new ArgumentNullException(nameof(layerType));
            this.Thickness = thickness;
            this.LayerType = layerType;
        }

        protected GlassProductLayer(string layerType)
        {
        }

        public string LayerType { get; set; }

        public double Thickness { get; set; }

        public string Description { get; set; }
    }
}
