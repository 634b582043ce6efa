/*
 * Abstract base for glass product layers; the discriminator attributes let stored layers load back
 * as LiteLayer, LaminatingLayer or InsulatingLayer.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json.Converters;
using System;

namespace FendeVio.Models;

[BsonDiscriminator(RootClass = true)]
[BsonKnownTypes(
    typeof(LiteLayer),
    typeof(LaminatingLayer),
    typeof(InsulatingLayer))]
public abstract class GlassProductLayer
{
    public abstract GlassProductLayer DeepCopy();

    /// <summary>
    /// Thickness is checked first, so a negative thickness with a null type throws
    /// ArgumentException.
    /// </summary>
    protected GlassProductLayer(double thickness, string layerType)
    {
        if (thickness < 0)
            throw new ArgumentException("Thickness must be greater than 0.", nameof(thickness));
        else if(layerType == null)
            throw new ArgumentNullException(nameof(layerType));

        Thickness = thickness;

        LayerType = layerType;
    }

    /// <summary>
    /// Sets nothing: LayerType stays null and Thickness 0 until assigned.
    /// </summary>
    protected GlassProductLayer(string layerType) { }

    public string LayerType { get; set; }

    public double Thickness { get; set; }

    public string? Description { get; set; }
}
