/*
 * Reads text DXF as line pairs: a group code line, then a value line. ReadRecord refills one
 * record owned by the caller on each call. It maps end of stream to code 0 with value EOF, so
 * loops stop as they would on a real end marker. FindNextSection builds on ReadRecord to skip
 * ahead to the next section header. DxfRecords exposes a finished record list through IDxfRecords.
 */
using System;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using System.IO;
using System.Runtime.InteropServices;

namespace vdDXF
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IDxfRecord)), Guid("15AFBD9F-FB89-439a-AA1B-574AEB2CB156")]
    public class DxfRecord : IDxfRecord
    {
        private short mCodeStr;
        private string mValueStr;
        /// <summary>
        /// Counts lines read on the current thread, including the final read that returns null.
        /// </summary>
        [ThreadStatic]
        internal static uint linepos;

        public short CodeStr
        {
            get { return mCodeStr; }
        }

        public string ValueStr
        {
            get { return mValueStr; }
        }
        internal DxfRecord()
        {
            mCodeStr = 0;
            mValueStr = "";
        }
        internal DxfRecord(DxfRecord rec)
        {
            mCodeStr = rec.mCodeStr;
            mValueStr = rec.mValueStr;
        }
        internal static string ReadLine(StreamReader file)
        {
            String Buffer = file.ReadLine();
            linepos++;
            return Buffer;
        }
        internal static void ReadRecord(StreamReader file, DxfRecord rec)
        {
            String Buffer;
            Buffer = ReadLine(file);
            if (Buffer == null)
            {
                rec.mCodeStr = 0;
                rec.mValueStr = "EOF";
                return;
            }
            Buffer = Buffer.Trim();
            //Without the line below, we come across files with 0 SOMETHING instead of
            //just having 0 as the line (done by autocad).
            if (Buffer.Contains(" ")) Buffer = Buffer.Substring(0, Buffer.IndexOf(' '));
            // A code line that is not a number yields code 0, because TryParse sets its output to
            // 0 when it fails.
            short.TryParse(Buffer, out rec.mCodeStr);
            rec.mValueStr = ReadLine(file);
        }
        /// <summary>
        /// Consumes records until it finds a code-0 SECTION record. It then maps the value of the
        /// next record to a Section without checking that record's code; an unknown name gives
        /// Section.Unknown. A code-0 EOF record, or the end of the stream, gives EndOfFile.
        /// </summary>
        internal static Section FindNextSection(StreamReader file)
        {
            DxfRecord rec=new DxfRecord();
            while (!file.EndOfStream)
            {
                ReadRecord (file , rec);
                if (rec.CodeStr == 0 && rec.ValueStr == "SECTION")
                {
                    ReadRecord (file , rec);
                    switch (rec.ValueStr)
                    {
                        case "HEADER": return Section.Header;
                        case "TABLES": return Section.Tables;
                        case "BLOCKS": return Section.Blocks;
                        case "ENTITIES": return Section.Entities;
                        case "OBJECTS": return Section.Objects;
                        case "ACDSDATA": return Section.ACDSDATA;
                        default: return Section.Unknown;
                    }
                }
                else if (rec.CodeStr == 0 && rec.ValueStr == "EOF")
                    return Section.EndOfFile;
            }
            return Section.EndOfFile;
        }
    }
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IDxfRecords)), Guid("C0BC799B-3FCE-4712-B633-4871C3E82C58")]
    public class DxfRecords : IDxfRecords
    {
        private vdArray<DxfRecord> mList = new vdArray<DxfRecord>();

        public int Count
        {
            get
            {
                // Count returns 0, and the indexer returns null, when the constructor was given a
                // null list.
                if (mList == null) return 0;
                return mList.Count;
            }
        }
        public IDxfRecord this[int index]
        {
            get
            {
                if (mList == null) return null;
                return mList[index];
            }
        }
        internal DxfRecords(VectorDraw.Generics.vdArray<DxfRecord> list)
        {
            mList = list;
        }
    }
}
