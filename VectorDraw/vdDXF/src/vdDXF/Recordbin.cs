/*
 * Holds one group code and its value text. ReadDXFRecord reads both lines through
 * DxfRecord.ReadLine, so they are counted in its line counter.
 */
using System.IO;

namespace vdDXF 
{
    internal class Recordbin
    {
        private int mCodeStr = 0;
        private string mValueStr = "";

        public Recordbin()
        {
        }
        public Recordbin(short code,string value)
        {
            mCodeStr = code;
            mValueStr = value;
        }
        public int CodeStr
        {
            get { return mCodeStr; }
            set { mCodeStr = value; }
        }
        public string ValueStr
        {
            set { mValueStr = value; }
            get { return mValueStr; }
        }
        internal static Recordbin ReadDXFRecord(StreamReader file)
        {
            Recordbin rec = new Recordbin();
            // int.Parse throws on a non-numeric code line, and at end of stream, where ReadLine
            // returns null.
            rec.CodeStr = int.Parse(DxfRecord.ReadLine(file));
            rec.ValueStr = DxfRecord.ReadLine(file);
            return rec;
        }
    }
}
