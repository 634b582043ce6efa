using System;

namespace FendeVio.App.Services.ShopDrawings
{
    public class DetailDrawing : DrawingBlock
    {
        public string FileLocation { get; set; }

        public string Label { get; set; }

        public string FramingSystemDescription { get; set; }

        /// <summary>
        /// When the .dwg file was last read off the disk.
        /// </summary>
        public DateTime LastReadFromDisk { get; set; }
    }
}
