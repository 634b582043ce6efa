/*
 * Marks an element, given by type, position, number or row, to be excluded from the elevation.
 * Through ISupportInitialize, EndInit moves a legacy "Order" entry in ExData into Number once it
 * is called after the object is populated.
 */
using System;
using System.ComponentModel;

namespace FendeVio.Models.Commands
{
    public class ExcludeCommand : ElevationCommand, ISupportInitialize
    {
        public const string CommandName = "ExcludeCommand";

        /// <summary>
        /// Both start at -1 when no value is supplied.
        /// </summary>
        public int Number { get; set; } = -1;
        public int Row { get; set; } = -1;

        public ExcludeCommand()
        {
            base.CommandName = CommandName;
        }

        public string Type { get; set; }
        public double X { get; set; }
        public string ParentCommandId { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// Nothing needs preparing before population; all the work happens in EndInit.
        /// </summary>
        public void BeginInit()
        {

        }

        public void EndInit()
        {
            if (ExData != null)
            {
                // For MetaHorizontal the number is shifted up by one, so Order 2 becomes Number 3;
                // any other type keeps 2.
                if (ExData.TryGetValue("Order", out var order))
                {
                    if (Type == "MetaHorizontal")
                    {
                        this.Number = ((int)order + 1);
                    }
                    else
                    {
                        this.Number = ((int)order);
                    }
                    // Removing the key means a second EndInit call leaves Number unchanged instead
                    // of applying the shift again.
                    ExData.Remove("Order");
                }
            }
        }
    }
}
