using Newtonsoft.Json;

namespace FendeVio.Models
{
    /// <summary>
    /// A structure that represents four typed values named Left, Top, Right, Bottom.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [JsonConverter(typeof(QuartetValueConverter))]
    public class QuartetValue<T>
    {
        public QuartetValue()
        {

        }
        /// <summary>
        /// Arguments run top, right, bottom, left, unlike QuartetOfDoubles, whose constructor takes
        /// left first.
        /// </summary>
        public QuartetValue(T top, T right, T bottom, T left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }
        public T Top { get; set; }
        public T Right { get; set; }
        public T Bottom { get; set; }
        public T Left { get; set; }
    }
}
