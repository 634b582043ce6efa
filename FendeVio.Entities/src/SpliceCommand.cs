using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// An object specifying how to key off of a part at a splice
    /// </summary>
    [ComVisible(true)]
    [Guid("39F7E121-726C-4E44-A959-84BDFC8C36F2")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SpliceCommand : ISpliceCommand
    {
        /// <summary>
        /// How far away in inches the part should start
        /// </summary>
        public double Position { get; set; }

        /// <summary>
        /// This number indicates which is the top, center and bottom cutout and their depth 
        /// respectively starting with 0 (top=0, center=1, bottom=2)
        /// or keeps default order number (which panel to start keying)
        /// </summary>
        public double Index { get; set; }
    }
}
