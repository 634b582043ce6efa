/*
 * Holds one part row of a framing component for COM callers and parses a typed part string into a
 * part number, a signed length adjustment and a quantity. SetPartNumberAndLengthFromString picks a
 * branch by which of '<', '>' and '*' appear. Strings that carry both an adjustment and a quantity
 * go to a helper that accepts either order. Each branch sets only the fields it reads, so the
 * others keep their earlier values. ToComponentPart then copies the ids, quantity and adjustment
 * into a ComponentPart entity.
 */
using System;
using FendeVio.Entities;
using FendeVio.Utilities;
using System.Runtime.InteropServices;

namespace FendeVio.UI.Controls.FramingSystem
{
    [ComVisible(true)]
    [Guid("678FD0DD-8BBF-42D4-913D-22742DC7C365"), ClassInterface(ClassInterfaceType.None)]
    public class ComponentPartViewModel : IComponentPartViewModel
    {
        public int PartId { get; set; }

        public string PartNumber { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The default of 1 means a string with no '*' leaves a single part.
        /// </summary>
        public int Quantity { get; set; } = 1;
        public double LengthAdjustment { get; set; }
        public int Index { get; set; }
        public int ComponentId { get; set; }
        public int SystemId { get; set; }
        /// <summary>
        /// Parses a formatted part string and sets the part number and length based on the values converted to the agreed upon precision.
        /// </summary>
        public void SetPartNumberAndLengthFromString(string input, int precision)
        {
            // structure is 0 or: "PartNumber"
            // or "PartNumber<-1/8"
            // or "PartNumber*11"
            // or "PartNumber<-1/8*11"
            // or "PartNumber>1/8*11"

            // this cannot be null
            if(string.IsNullOrWhiteSpace(input))
            {
                // Empty and whitespace-only strings are rejected with ArgumentNullException, just
                // like null.
                throw new ArgumentNullException("input", "input argument cannot be empty");
            }
            
            // '<' is tested before '>', and the combined forms before the single ones. '<' negates
            // the adjustment, while '>' keeps its sign.
            if(input.Contains("<") && input.Contains("*"))
            {
                var lessThanIndex = input.IndexOf('<');
                var asteriskIndex = input.IndexOf('*');
                var positiveAdjustment = false; // we need to know if this is a positive or negative adjustment
                ParsePartNumberAndAdjustmentAndQuantity(input, asteriskIndex, lessThanIndex, positiveAdjustment, precision);
                return;
            }
                
            if(input.Contains(">") && input.Contains("*"))
            {
                var greaterThanIndex = input.IndexOf('>');
                var asteriskIndex = input.IndexOf('*');
                var positiveAdjustment = true; // we need to know if this is a positive or negative adjustment
                    ParsePartNumberAndAdjustmentAndQuantity(input, asteriskIndex, greaterThanIndex, positiveAdjustment, precision);
                return;
            }

            if(input.Contains("<"))
            {
                var lessThanIndex = input.IndexOf('<');
                PartNumber = input.Substring(0, lessThanIndex).Trim();
                var variableStr = input.Substring(input.IndexOf('<') + 1);
                // The measurement is rounded to the requested precision before it is negated. For
                // example, 'AB12<1/8' gives PartNumber 'AB12' and the rounded value of 1/8 with
                // its sign flipped.
                LengthAdjustment = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(variableStr), precision) * -1.0;
                return;
            }

            if(input.Contains(">"))
            {
                var greaterThanIndex = input.IndexOf('>');
                PartNumber = input.Substring(0, greaterThanIndex).Trim();
                var variableStr = input.Substring(input.IndexOf('>') + 1);
                LengthAdjustment = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(variableStr), precision);
                return;
            }

            if(input.Contains("*"))
            {
                // handles the case where the length adjustment is empty
                var asteriskIndex = input.IndexOf('*');
                
                PartNumber = input.Substring(0, asteriskIndex).Trim();

                var variableStr = input.Substring(input.IndexOf('*') + 1);
                
                // int.Parse throws FormatException when the text after '*' is not a whole number,
                // as in 'AB12*' or 'AB12*2.5'.
                Quantity = int.Parse(variableStr);
                
                return;
            }

            // if we got here it is just a part number because nothing else is identified.
            PartNumber = input.Trim();
        }

        /// <summary>
        /// PartNumber and Description are not carried over, and the adjustment is narrowed to
        /// float.
        /// </summary>
        internal ComponentPart ToComponentPart()
        {
            return new ComponentPart()
            {
                SystemId = this.SystemId,
                ComponentId = this.ComponentId,
                Index = this.Index,
                PartId = this.PartId,
                LengthAdjustment = (float)this.LengthAdjustment,
                Quantity = this.Quantity
            };
        }

        private void ParsePartNumberAndAdjustmentAndQuantity(string input, int indexOfAsterisk, int indexOfGreaterOrLessThan, bool isPositiveAdjustment, int precision)
        {
            // The multiplier is applied after rounding, so for a positive measurement '<' gives a
            // negative adjustment and '>' a positive one.
            var operatorMultiplier = isPositiveAdjustment ? 1 : -1;
                
            // This branch handles the adjustment before the quantity, as in 'AB12<1/8*11'. With
            // '<' at 4 and '*' at 8, the part number is 'AB12', the adjustment text is the 3
            // characters from index 5, '1/8', and the quantity is '11'.
            if(indexOfGreaterOrLessThan < indexOfAsterisk)
            {
                PartNumber = input.Substring(0, indexOfGreaterOrLessThan).Trim();
                var variableStr = input.Substring(indexOfGreaterOrLessThan + 1, indexOfAsterisk - (indexOfGreaterOrLessThan + 1));
                
                LengthAdjustment = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(variableStr), precision) * operatorMultiplier;

                var quantityStr = input.Substring(indexOfAsterisk + 1);

                Quantity = int.Parse(quantityStr);
            }
            else
            {
                // This branch handles the quantity before the adjustment, as in 'AB12*11>1/8'.
                // With '*' at 4 and '>' at 7, the quantity text is the 2 characters from index 5,
                // '11', and the adjustment text is '1/8'.
                PartNumber = input.Substring(0, indexOfAsterisk).Trim();
                    
                var quantityStr = input.Substring(indexOfAsterisk + 1, indexOfGreaterOrLessThan - (indexOfAsterisk + 1));
                    
                Quantity = int.Parse(quantityStr);

                var variableStr = input.Substring(indexOfGreaterOrLessThan + 1);

                LengthAdjustment = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(variableStr), precision) * operatorMultiplier;
            }
        }
    }
}
