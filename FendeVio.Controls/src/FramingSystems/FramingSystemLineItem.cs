/*
 * Copies a FramingSystem entity's fields into a read-only row for the framing systems list, with
 * every value set once in the constructor and fixed afterwards by the private setters.
 */
using System;
using GalaSoft.MvvmLight;
using FendeVio.Entities;

namespace FendeVio.Controls.FramingSystems
{
    public class FramingSystemLineItem
    {
        /// <summary>
        /// fs must not be null because each of its members is read directly, and the entity's
        /// Favorites flag becomes IsFavorite.
        /// </summary>
        public FramingSystemLineItem(FendeVio.Entities.FramingSystem fs)
        {
            this.Id = fs.Id;
            this.IsFavorite = fs.Favorites;
            this.Description = fs.Description;
            this.FrameType = fs.FrameType;
            this.Profile = fs.Profile;
            this.Depth = fs.Depth;
            this.GlazingMethod = fs.GlazingMethod;
            this.GlassThickness = fs.GlassThickness;
            this.GlassPosition = fs.GlassPosition;
            // Copied as it stands, so the row keeps the timestamp the entity held when this item
            // was built.
            this.LastModified = fs.LastModified;
        }
        public int Id { get; private set; }
        public bool IsFavorite { get; private set; }
        public string Description { get; private set; }
        public string FrameType { get; private set; }
        public double Profile { get; private set; }
        public double Depth { get; private set; }
        public string GlazingMethod { get; private set; }
        public double GlassThickness { get; private set; }
        public string GlassPosition { get; private set; }
        public DateTime LastModified { get; private set; }
    }
}
