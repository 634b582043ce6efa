using System;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// A vertical line at a horizontal position whose identity for equality and hashing is
/// VerticalNumber alone, so two lines with the same number are equal even at different positions.
/// </summary>
public class CenterLine : IEquatable<CenterLine>, ICloneable
{
    public int VerticalNumber { get; set; }

    /// <summary>
    /// Horizontal horizontal position
    /// </summary>
    public double Position { get; set; }

    /// <summary>
    /// Original horizontal lines can be changed so this will be always the same
    /// </summary>
    public double OriginalPosition { get; set; }

    public bool IsNotInDrawing { get; set; }

    public bool Equals(CenterLine other)
    {
        if (other == null)
        {
            return false;
        }

        if (System.Object.ReferenceEquals(this, other))
        {
            return true;
        }

        return this.VerticalNumber == other.VerticalNumber;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (System.Object.ReferenceEquals(this, obj))
        {
            return true;
        }

        // An object of a different runtime type is never equal through this overload.
        if (obj.GetType() != this.GetType())
        {
            return false;
        }

        return Equals((CenterLine)obj);
    }

    public override int GetHashCode()
    {
        // The hash is the number itself, which matches Equals; for example, every line numbered 3
        // hashes to 3.
        return this.VerticalNumber;
    }

    public object Clone()
    {
        // All four properties are value types, so this shallow copy shares nothing with the
        // source.
        return this.MemberwiseClone();
    }
}
