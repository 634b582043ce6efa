/*
 * Converts a binary DXF file into the text DXF layout, one code line and one value line per
 * record, and returns it as a StreamReader over memory. LoadRecords skips the 22-byte identifier
 * and uses the next two bytes to choose between two binary layouts. Read2000Binary reads two-byte
 * group codes and Read12Binary reads one-byte codes. Checkcode2000 and Checkcode12 map each code
 * to the type of value that follows. The Read helpers turn that value into text, so each record is
 * stored as a Recordbin with a string value.
 */
using System;
using System.Text;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using System.IO;

namespace vdDXF
{
      // used to contain the records readed from file
    internal class Records : VectorDraw.Generics.vdArray <Recordbin>
    {
        public Records()
        {
        }
        public Records(int capacity)
            : base(capacity)
        {
        }
        #region Version 2000 Helper Functions

        /// <summary>
        /// Maps a two-byte group code to a value type through code / 10. 2 is a string, 3 a double,
        /// 4 an Int16, 5 an Int32, 6 an Int64, 7 and 9 binary chunks, and 8 a byte. Examples: code
        /// 10 gives 1, so it returns 3 (double); code 95 gives 9, so Int32; code 160 gives 16, so
        /// Int64; code 290 gives 29, so byte.
        /// </summary>
        internal static int Checkcode2000(int code)
        {
            int code3 = code / 10;
            switch (code3)
            {
                case 16:
                    return 6;

                case 0:
                case 10:
                case 30:
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 39:
                case 41:
                case 43:
                case 100:
                    // Code 1004 and code 310 both fall in this string group, so they are singled
                    // out first to get their binary handling.
                    if (code == 1004) //(300)Store in a BinData class
                        return 7;
                    else if (code == 310) //(310 339)Store in a BinData class
                        return 9;
                    else return 2;

                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 11:
                case 12:
                case 13:
                case 14:
                case 21:
                case 22:
                case 23:
                case 46:
                case 47:
                case 101:
                case 102:
                case 103:
                case 104:
                case 105:
                    return 3;
                case 6:
                case 7:
                case 17:
                case 27:
                case 28:
                case 37:
                case 38:
                case 40:
                case 45:
                case 106:
                    return 4;
                case 9:
                case 42:
                case 44:
                    return 5;
                case 29:
                    return 8;
            }

            //boolean flags
            if (code == 1070)
                return 4;
            if (code == 1071)
                return 5;

            // 0 means no value is read for this code in Read2000Binary. The next two bytes are
            // then taken as the following group code.
            return 0;
        }

        #endregion
        #region Version 12 Helper Functions
        /// <summary>
        /// Same scheme for one-byte codes. Code 0 maps to a string, 10–19 to doubles, 60–79 to
        /// Int16 and 90–99 to Int32.
        /// </summary>
        internal static int Checkcode12(byte code)
        {
            int code3 = code / 10;
            switch (code3)
            {
                case 0:
                case 10:
                case 100:
                    return 2;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 11:
                case 12:
                case 13:
                case 14:
                case 21:
                case 22:
                case 23:
                    return 3;
                case 6:
                case 7:
                case 17:
                    return 4;
                case 9:
                    return 5;
            }

            // Code 255 marks an extended-data record whose real code and value Read12Xprops reads.
            if (code == 255)
                return 6;

            return 0;
        }

        #endregion
        #region reader functions ( Adapt to 2000 )
        /// <summary>
        /// Collects bytes up to and including the terminating zero byte, leaving the stream just
        /// past it, and decodes them as UTF-8.
        /// </summary>
        internal static string ReadString(BinaryReader reader)
        {
            byte code;
            ByteArray array = new ByteArray();
            do
            {
                code = reader.ReadByte();
                if (code != 0x0) //null
                    array.Add(code);
            } while (code != 0x0);
            return array.ToEncodedString(System.Text.Encoding.UTF8).TrimEnd('\0');
        }

        /// <summary>
        /// Formats with the number format from Activator, so the text can be parsed back the same
        /// way by the text reader.
        /// </summary>
        internal static string ReadDouble(System.IO.BinaryReader reader)
        {
            return reader.ReadDouble().ToString(VectorDraw.Serialize.Activator.GetNumberFormat());
        }
        internal static string ReadInt16(System.IO.BinaryReader reader)
        {
            return reader.ReadInt16().ToString();
        }

        internal static string ReadInt64(System.IO.BinaryReader reader)
        {
            return reader.ReadInt64().ToString(); 
        }
        internal static string ReadInt32(System.IO.BinaryReader reader)
        {
            return (reader.ReadInt32()).ToString();
        }

        /// <summary>
        /// JumpValue consumes bytes through the first zero byte. JumpValue0 consumes zero bytes
        /// through the first non-zero byte, and that non-zero byte is consumed too.
        /// </summary>
        internal static void JumpValue(System.IO.BinaryReader reader)
        {
            for (byte b = 0x01; b != 0; b = reader.ReadByte()) ;
        }
        internal static void JumpValue0(System.IO.BinaryReader reader)
        {
            for (byte b = 0x00; b == 0x00; b = reader.ReadByte()) ;
        }


        /// <summary>
        /// Reads a length byte, then that many bytes, each as two uppercase hex digits. A byte 0x0A
        /// gives "A" from Hex, padded to "0A". Inserting at i*2 appends, because the string is
        /// already i*2 long. A length of 0 returns an empty string.
        /// </summary>
        internal static string ReadBinData(System.IO.BinaryReader reader)
        {
            byte length = reader.ReadByte();
            string array = new string(' ', 0);
            string val = " ";
            for (int i = 0; i <= (length - 1); i++)
            {
                val = Microsoft.VisualBasic.Conversion.Hex(reader.ReadByte());
                if (val.Length == 2)
                    array = array.Insert(i * 2, val);
                else
                    array = array.Insert(i * 2, "0" + val);
            }
            return array;
        }

        #endregion
        #region reader functions ( Adapt to 12 )

        /// <summary>
        /// Reads the real two-byte code that follows a 255 marker, then the value it implies. Codes
        /// with no matching branch read no value and keep an empty string.
        /// </summary>
        internal static Recordbin Read12Xprops(BinaryReader reader)
        {
            int code = reader.ReadInt16();
            int code3 = code / 10;

            Recordbin rec = new Recordbin();

            if (code3 == 100)//str
            {
                if (code == 1004)
                    rec.ValueStr = ReadBinData(reader);
                else
                    rec.ValueStr = ReadString(reader);
            }
            else if (code3 >= 101 && code3 < 106)//Doubles
            {
                // Codes 1011–1013 carry three coordinates, each further one separated by a byte
                // and an Int16. Only the first double is kept; the rest are read and dropped.
                if (code == 1013 || code == 1012 || code == 1011)
                {
                    rec.ValueStr = ReadDouble(reader);
                    reader.ReadByte();
                    reader.ReadInt16();
                    ReadDouble(reader);
                    reader.ReadByte();
                    reader.ReadInt16(); ;
                    ReadDouble(reader);
                }
                else
                    rec.ValueStr = ReadDouble(reader);
            }
            else if (code3 == 106 || code == 1070)
                rec.ValueStr = reader.ReadInt16().ToString();
            else if (code == 1071)
                rec.ValueStr = reader.ReadInt32().ToString();
            rec.CodeStr = code;

            return rec;
        }

        /// <summary>
        /// Writes each record as a code line and a value line to a fixed file on drive C.
        /// </summary>
        internal static void DebugPrintBinaryFile(Records rec)
        {
            Recordbin Rec = new Recordbin();
            System.IO.FileStream o_file = System.IO.File.Create("c:\\testrecords.dxf");
            System.IO.TextWriter o_StreamWriter = new System.IO.StreamWriter(o_file);
            o_StreamWriter.Flush();

            foreach (Recordbin rec2 in rec)
            {
                o_StreamWriter.WriteLine(rec2.CodeStr.ToString());
                o_StreamWriter.WriteLine(rec2.ValueStr);
            }

            o_StreamWriter.Flush();
            o_file.Close();
        }
        #endregion


        /// <summary>
        /// Reads two-byte code and value pairs until the stream ends. Each value's type comes from
        /// Checkcode2000, applied to the code that preceded it. startcode is the code LoadRecords
        /// already read. Exceptions inside the loop are swallowed, and the loop re-checks the
        /// stream position. So a read failing at the end, such as ReadInt16, ends the conversion
        /// instead of throwing.
        /// </summary>
        internal static void Read2000Binary(System.IO.BinaryReader reader, Records ret, int startcode )
        {
            short code = 0;
            int code3 = Checkcode2000(startcode);
            // strLast keeps the last string value read. strL keeps the last Int32 or Int64 value
            // read, which a following 310 record uses as its total byte length.
            string strLast="";
            string strL = "";
            while (reader.BaseStream.Position < reader.BaseStream.Length )
            {
                try
                {
                    switch (code3)
                    {
                        case 1: //jump one value
                            JumpValue(reader);
                            break;

                        case 2://string
                            strLast = ReadString(reader);
                            ret.AddItem(new Recordbin(code, strLast));
                            break;

                        case 3://double
                            ret.AddItem(new Recordbin(code, ReadDouble(reader)));
                            break;

                        case 4://Int16
                            ret.AddItem(new Recordbin(code, ReadInt16(reader)));
                            break;

                        case 5://Int32
                            strL = ReadInt32(reader).ToString();
                            ret.AddItem(new Recordbin(code, strL));
                            break;

                        case 6://Int64
                            strL = ReadInt64(reader).ToString();
                            ret.AddItem(new Recordbin(code, strL));
                            break;

                        case 7:// BinData(300)
                            ret.AddItem (new Recordbin (code ,ReadBinData(reader)));
                            break;

                        case 8://Byte
                            ret.AddItem(new Recordbin(code, reader.ReadByte().ToString()));
                            break;

                        // strL holds the length from the preceding integer record. While over 127
                        // bytes remain, it reads a 128-byte block as one hex record, lowers the
                        // count by 127 and skips the repeated group code. Example: 300 gives two
                        // full blocks, leaving 46. The remainder is then read as a last record and
                        // its trailing zero byte skipped. With no numeric strL, one
                        // length-prefixed chunk is read instead.
                        case 9:// BinData (310 to 339) Chunks
                            int length;
                            if (!int.TryParse(strL, out length))
                            {
                                ret.AddItem(new Recordbin(code, ReadBinData(reader)));
                                break;
                            }
                            while (length > 127)
                            {
                                VectorDraw.Geometry.ByteArray o_Array = new VectorDraw.Geometry.ByteArray(reader.ReadBytes(128));
                                string str = o_Array.ToHexString();
                                ret.AddItem(new Recordbin(code, str));
                                length -= 127;
                                reader.ReadInt16();//same code read again skip it 
                            }
                            //0x00 is the end of data thus 0x00 is length+=1 but if stored in a 256byte array we doesn't need the +=1
                            if (length >0)
                            {
                                VectorDraw.Geometry.ByteArray o_Array = new VectorDraw.Geometry.ByteArray(reader.ReadBytes(length)); //skip the NULL of the end
                                reader.ReadByte(); //skip 0 byte manually
                                string str = o_Array.ToHexString();
                                ret.AddItem(new Recordbin(code, str));
                            }
                            break;
                    }
                    // The length is cleared after any record that is not an integer, so only an
                    // Int32 or Int64 directly before a 310 record feeds case 9.
                    if (code3 != 5 && code3 != 6)
                        strL = "";
                    code = reader.ReadInt16();
                    code3 = Checkcode2000(code);
                    // When a value read "THUMBNAILIMAGE", the record before it has its value
                    // replaced by EOF and reading stops. The text reader then ends there.
                    if (strLast == "THUMBNAILIMAGE")
                    {
                        ret[ret.Count - 2].ValueStr = "EOF";
                        break;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads one-byte code and value pairs. Records are appended to ret until the stream is
        /// exhausted.
        /// </summary>
        internal static void Read12Binary(System.IO.BinaryReader reader, Records ret) //recordlist
        {
            byte code = 0;
            // The first code is taken to be 0, a string. LoadRecords has already consumed two
            // bytes: the one-byte code 0 and the first character of the section name. So the
            // position is moved back one byte, to that character, before the string is read.
            int code3 = Checkcode12(code);
            reader.BaseStream.Seek(reader.BaseStream.Position - 1, SeekOrigin.Begin);

            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                switch (code3)
                {
                    case 1:
                        JumpValue(reader);
                        break;
                    case 2:
                        ret.AddItem (new Recordbin ((short)code,ReadString(reader)));
                        break;

                    case 3:
                        ret.AddItem(new Recordbin((short)code, ReadDouble(reader)));
                        break;

                    case 4:
                        ret.AddItem(new Recordbin((short)code, ReadInt16(reader)));
                        break;

                    case 5:
                        ret.AddItem(new Recordbin((short)code, ReadInt32(reader)));
                        break;

                    case 6:
                        ret.AddItem(Read12Xprops(reader));
                        break;
                }

                // Reading the next code at end of stream throws, and the exception is ignored. The
                // position check then ends the loop.
                try
                {
                    code = reader.ReadByte();
                    code3 = Checkcode12(code);
                }
                catch
                {
                }

            }
        }


        /// <summary>
        /// Opens the binary file and reads every record into memory. It writes them out as text
        /// line pairs and returns a reader positioned at the start, which DxfRecord.ReadRecord can
        /// then consume like a text DXF file.
        /// </summary>
        public StreamReader LoadRecords(string cFilename)
        {
            System.IO.FileStream i_file;
            Records ret = new Records(2048); //2048 is a number based on experience (for better performance)
                i_file = System.IO.File.OpenRead(cFilename);
                BinaryReader reader = new System.IO.BinaryReader(i_file);

                reader.ReadBytes(22); //Skip Identifier (see DXF Reference)
                // In the 2000 layout these two bytes are the two-byte code 0, giving 0. In the
                // version 12 layout they are the one-byte code 0 plus the first character of the
                // section name, giving a non-zero value.
                int sectionTypeCode = reader.ReadInt16(); //I am checking a section instead of code because its faster and code can be derived from sectionCode
                if (sectionTypeCode == 0)
                {
                    Read2000Binary(reader, ret , sectionTypeCode);
                }
                else
                    Read12Binary(reader, ret);

                MemoryStream ms = new MemoryStream();
                StreamWriter sw = new StreamWriter(ms);
                // AutoFlush pushes every WriteLine into the memory stream, so the stream is
                // complete before it is rewound.
                sw.AutoFlush = true;
                foreach (Recordbin rec2 in ret)
                {//we have to convert records to a dxftype recordersReader
                    sw.WriteLine(rec2.CodeStr.ToString());
                    sw.WriteLine(rec2.ValueStr);
                }
                ms.Flush();
                sw.BaseStream.Flush();
                i_file.Close();
                // The memory stream is rewound here so the returned StreamReader starts at the
                // first record.
                sw.BaseStream.Seek(0, SeekOrigin.Begin);
                return new StreamReader(ms);
        }
    }
}
