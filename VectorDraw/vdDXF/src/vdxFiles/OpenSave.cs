/*
 * Opens and saves a vdDocument by routing on the filename extension to the matching reader or
 * writer. These are the VDF stream reader and writer, the built-in DXF reader and writer, and the
 * vdxFcnv and OpenVDF conversion utilities for DWG, DGN, DWF, metafiles, VDI, VDP, SKP, STL and
 * PDF. In Open, several branches return only on success, so a failed attempt falls through to a
 * later branch whose extension test also matches. DWG import and export can pass through a
 * temporary DXF file, depending on ImportDWGFlags or on running under Mono. progreessTmp forwards
 * the converters' percent callbacks to the top document's progress meter.
 */
using System;
using System.IO;
using System.Windows.Forms;
using VectorDraw.Professional.Serialize;
using OpenVDF;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.Utilities;
using vdDXF;
using vdxFcnv;


namespace vdxFiles
{
	/// <summary>
	/// Adapts a converter's short percent callback to the document's progress meter.
	/// </summary>
	class progreessTmp : IDisposable
	{
        public delegate void PercentMeter2(short val);
        VectorDraw.Professional.vdObjects.vdDocument mdocument;

        public progreessTmp(VectorDraw.Professional.vdObjects.vdDocument document)
        {
            mdocument = document;
        }

        public void OnPercent2(short val)
        {
            // The meter takes a fraction, so 45 becomes 0.45.
            mdocument.MeterProgress.SetProgressBarPercent(val / (double)100);
        }

        public void Dispose()
        {
            // Only releases the document reference. Callers here dispose it after stopping the
            // meter.
            this.mdocument = null;
        }
	}

    public static class OpenSave
    {
        private static bool mDisableVdrawDxf;

        public static bool DisableVdrawDxf
        {
            // Reads true only when the flag is set and ConversionUtilities.Validate succeeds. If
            // validation fails, the built-in DXF reader and writer are still used.
            get
            {
                if (mDisableVdrawDxf && !vdxFcnv.ConversionUtilities.Validate())
                    return false;
                return mDisableVdrawDxf;
            }
            set
            {
                mDisableVdrawDxf = value;
            }
        }

        public static bool ExportOnlyPOLYLINE
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true when the document was loaded. Exceptions in the direct VDF, temporary-DXF
        /// and VDF-stream paths are reported through RaiseGenericError. The other branches have no
        /// try block of their own.
        /// </summary>
        public static bool Open(vdDocument doc, string filename)
        {
            vdDocument topDocument = doc.TopMostDocumet;
            bool success = false;

            // .vdf is first read directly. If IsVdfValid rejects the stream, the file is closed
            // and the name falls through to the VDF conversion branch further down.
            if (filename.EndsWith(".vdf", StringComparison.CurrentCultureIgnoreCase))
            {
                FileStream fileStream = File.OpenRead(filename);
                vdfReader reader = new vdfReader(fileStream);
                success = false;
                if (OpenVDF.StreamReader.IsVdfValid(reader, false))
                {
                    try
                    {
                        success = OpenVDF.StreamReader.ReadDocument(reader, doc, false);
                    }
                    catch (Exception ex)
                    {
                        topDocument.RaiseGenericError("vdDocument.Open", ex.Message);
                        // After a read error, the document is reset with New before false is
                        // returned.
                        doc.New();
                        success = false;
                    }
                    fileStream.Close();
                    return success;
                }
                fileStream.Close();
            }

            // The built-in DXF reader is used under Mono or when DisableVdrawDxf reads false, and
            // its result is returned as is. Otherwise .dxf goes on to the OpenDwg branch.
            if (VectorDraw.WinMessages.Kernel32.IsMonoVM || !DisableVdrawDxf)
            {
                if (filename.EndsWith(".dxf", StringComparison.CurrentCultureIgnoreCase))
                {
                    vdDXFopen dxfOpen = new vdDXFopen();
                    success = dxfOpen.LoadDXF(doc, filename);
                    return success;
                }
            }

            // DWG takes this path under Mono or when bit 4 of ImportDWGFlags is set, and DGN only
            // under Mono. The file is converted to a temporary DXF and loaded with the built-in
            // reader. On failure the name falls through to OpenDwg.
            if ((filename.EndsWith(".dwg", StringComparison.CurrentCultureIgnoreCase) && (VectorDraw.WinMessages.Kernel32.IsMonoVM || ((int)doc.TopMostDocumet.FileProperties.ImportDWGFlags & 4) == 4))
                || (VectorDraw.WinMessages.Kernel32.IsMonoVM && filename.EndsWith(".dgn", StringComparison.CurrentCultureIgnoreCase)))
            {
                doc.New();
                // GetTempFileName creates an empty file, which is deleted so only its name is
                // reused: a temp name such as tmpAB12.tmp becomes tmpAB12.dxf in the temp folder.
                string tempFile = Path.GetTempFileName();
                File.Delete(tempFile);
                tempFile = Path.GetTempPath() + vdGlobals.GetFileNameWithoutExtension(tempFile);
                tempFile += ".dxf";
                string oldSupportPath = doc.SupportPath;
                try
                {
                    // Bit 1 of ImportDWGFlags is passed as the converter's last argument, and
                    // default(DxfVersion) is that enum's zero value.
                    success = vdxFcnv.ConversionUtilities.ConvertDwg2Dxf(doc, filename, tempFile, default(vdxFcnv.ConversionUtilities.DxfVersion), ((int)doc.TopMostDocumet.FileProperties.ImportDWGFlags & 1) == 1);
                    if (success)
                    {
                        // The source file's folder is added to SupportPath only while the
                        // temporary DXF loads. The old path is restored below whether or not
                        // loading succeeded.
                        doc.SupportPath = doc.SupportPath + ";" + Path.GetDirectoryName(filename);
                        vdDXFopen dxfOpen = new vdDXFopen();
                        success = dxfOpen.LoadDXF(doc, tempFile);
                    }
                }
                catch (Exception ex)
                {
                    doc.RaiseGenericError("vdDocument.Open", ex.Message);
                    success = false;
                }
                doc.SupportPath = oldSupportPath;
                try
                {
                    // The temporary file is removed even after a failed conversion, and a failure
                    // to delete it is only reported.
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    doc.RaiseGenericError("vdDocument.Open", ex.Message);
                }
                if (success)
                    return success;
            }

            if (filename.EndsWith(".dwg", StringComparison.CurrentCultureIgnoreCase)
                || filename.EndsWith(".dxf", StringComparison.CurrentCultureIgnoreCase)
                || filename.EndsWith(".dgn", StringComparison.CurrentCultureIgnoreCase)
                || filename.EndsWith(".dwf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Any of these four extensions that earlier branches did not return for ends here.
                // The OpenDwg result is returned even when false.
                success = vdxFcnv.ConversionUtilities.OpenDwg(doc, filename);
                return success;
            }

            if (filename.EndsWith(".wmf", StringComparison.CurrentCultureIgnoreCase) || filename.EndsWith(".emf", StringComparison.CurrentCultureIgnoreCase))
            {
                success = OpenVDF.ConversionUtilities.OpenMetafile(filename, doc);
                if (success)
                    return success;
            }

            // A .vdf reaches this point only after the direct read above found it invalid. The
            // converter produces a VDF stream in memory, which is then checked and read like a
            // file.
            if (filename.EndsWith(".vdf", StringComparison.CurrentCultureIgnoreCase) || filename.EndsWith(".vdi", StringComparison.CurrentCultureIgnoreCase))
            {
                MemoryStream memoryStream = null;
                // The progress meter is started before the conversion and stopped after it, and
                // progreessTmp is disposed only after the meter stops.
                progreessTmp progress = new progreessTmp(topDocument);
                topDocument.MeterProgress.start("Importing Drawing File...", 100L);
                memoryStream = OpenVDF.ConversionUtilities.OpenVdf_ConvertToStream(doc, filename, new progreessTmp.PercentMeter2(progress.OnPercent2));
                topDocument.MeterProgress.stop();
                progress.Dispose();
                if (memoryStream != null)
                {
                    vdfReader reader = new vdfReader(memoryStream);
                    success = false;
                    try
                    {
                        if (OpenVDF.StreamReader.IsVdfValid(reader, false))
                            success = OpenVDF.StreamReader.ReadDocument(reader, doc, false);
                    }
                    catch (Exception ex)
                    {
                        topDocument.RaiseGenericError("vdDocument.Open", ex.Message);
                        doc.New();
                        success = false;
                    }
                    memoryStream.Close();
                    if (success)
                        return success;
                }
            }

            if (filename.EndsWith(".vdp", StringComparison.CurrentCultureIgnoreCase))
            {
                progreessTmp progress = new progreessTmp(topDocument);
                topDocument.MeterProgress.start("Importing Drawing File...", 100L);
                success = OpenVDF.ConversionUtilities.OpenVdp(filename, doc, new progreessTmp.PercentMeter2(progress.OnPercent2));
                topDocument.MeterProgress.stop();
                progress.Dispose();
                if (success)
                    return success;
            }

            if (filename.EndsWith(".skp", StringComparison.CurrentCultureIgnoreCase))
                success = vdxFcnv.ConversionUtilities.OpenSKP(doc, filename);

            if (filename.EndsWith(".stl", StringComparison.CurrentCultureIgnoreCase))
                success = vdxFcnv.ConversionUtilities.OpenSTL(doc, filename);

            // openpdf reports success by returning 0. The -1 argument is passed through unchanged.
            if (filename.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                success = vdxFcnv.ConversionUtilities.openpdf(doc, filename, -1) == 0;

            // Unknown extensions return false. The SKP, STL and PDF results are returned even when
            // false.
            return success;
        }

        /// <summary>
        /// Returns true when the file was written. .vdf is written directly by vdfWriter unless
        /// doc.Version is one of the listed VDF3xx, VDF4xx or VDF500 values. Those versions, and
        /// every other extension, go to the else branch.
        /// </summary>
        public static bool Save(vdDocument doc, string filename)
        {
            vdDocument topDocument = doc.TopMostDocumet;
            bool success = false;

            if (filename.EndsWith(".vdf", StringComparison.CurrentCultureIgnoreCase)
                && doc.Version != "VDF301" && doc.Version != "VDF302" && doc.Version != "VDF303" && doc.Version != "VDF304"
                && doc.Version != "VDF305" && doc.Version != "VDF306" && doc.Version != "VDF307" && doc.Version != "VDF308"
                && doc.Version != "VDF400" && doc.Version != "VDF401" && doc.Version != "VDF402" && doc.Version != "VDF403"
                && doc.Version != "VDF404" && doc.Version != "VDF405" && doc.Version != "VDF406" && doc.Version != "VDF500")
            {
                // The document is first serialized in full into memory, so the target file is
                // created only after Write succeeds.
                MemoryStream memoryStream = new MemoryStream();
                vdfWriter writer = new vdfWriter(memoryStream);
                success = OpenVDF.StreamWriter.Write(writer, doc, false);
                if (success)
                {
                    try
                    {
                        FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read);
                        memoryStream.Seek(0L, SeekOrigin.Begin);
                        byte[] buffer = new byte[4096];
                        int position = 0;
                        // The data is copied in 4096-byte blocks, stopping when Read returns 0 or
                        // position reaches the stream length. An I/O error sets success to false
                        // instead of throwing.
                        while (position < memoryStream.Length)
                        {
                            int read = memoryStream.Read(buffer, 0, buffer.Length);
                            if (read == 0)
                                break;
                            fileStream.Write(buffer, 0, read);
                            position += buffer.Length;
                        }
                        fileStream.Close();
                    }
                    catch
                    {
                        success = false;
                    }
                }
                writer.Close();
            }
            else
            {
                if (filename.EndsWith(".dxf", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The built-in DXF writer is skipped when doc.Version ends with 2007 or
                    // DisableVdrawDxf reads true, except under Mono. A skipped .dxf save reaches
                    // SaveDwg below.
                    if (VectorDraw.WinMessages.Kernel32.IsMonoVM || (!doc.Version.EndsWith("2007") && !DisableVdrawDxf))
                    {
                        vdDXFSAVE dxfSave = new vdDXFSAVE();
                        success = dxfSave.SaveDXF(doc, filename);
                        return success;
                    }
                }

                if (filename.EndsWith(".dwg", StringComparison.CurrentCultureIgnoreCase)
                    || filename.EndsWith(".dxf", StringComparison.CurrentCultureIgnoreCase)
                    || filename.EndsWith(".dgn", StringComparison.CurrentCultureIgnoreCase))
                {
                    success = false;
                    if (filename.EndsWith(".dwg", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Under Mono, or with bit 4 of ImportDWGFlags set, DWG is written as a
                        // temporary DXF first, named as in Open, and then converted with
                        // ConvertDxf2Dwg.
                        if (VectorDraw.WinMessages.Kernel32.IsMonoVM || ((int)doc.TopMostDocumet.FileProperties.ImportDWGFlags & 4) == 4)
                        {
                            string tempFile = Path.GetTempFileName();
                            File.Delete(tempFile);
                            tempFile = Path.GetTempPath() + vdGlobals.GetFileNameWithoutExtension(tempFile);
                            tempFile += ".dxf";
                            try
                            {
                                vdDXFSAVE dxfSave = new vdDXFSAVE();
                                success = dxfSave.SaveDXF(doc, tempFile);
                                if (success)
                                    success = vdxFcnv.ConversionUtilities.ConvertDxf2Dwg(doc, tempFile, filename);
                            }
                            catch (Exception ex)
                            {
                                doc.RaiseGenericError("vdDocument.Save", ex.Message);
                                success = false;
                            }
                            try
                            {
                                File.Delete(tempFile);
                            }
                            catch (Exception ex)
                            {
                                doc.RaiseGenericError("vdDocument.Open", ex.Message);
                            }
                        }
                    }
                    // SaveDwg is the fallback for every DWG, DXF or DGN save that has not
                    // succeeded yet, including a failed temporary-DXF conversion.
                    if (!success)
                        success = vdxFcnv.ConversionUtilities.SaveDwg(doc, filename);
                }
                else if (filename.EndsWith(".dwf", StringComparison.CurrentCultureIgnoreCase))
                {
                    // DWF export is not attempted under Mono and returns false.
                    if (VectorDraw.WinMessages.Kernel32.IsMonoVM)
                    {
                        success = false;
                    }
                    else
                    {
                        progreessTmp progress = new progreessTmp(topDocument);
                        topDocument.MeterProgress.start("Exporting Drawing File...", 100L);
                        success = vdxFcnv.ConversionUtilities.ExportSVG_DWF(filename, doc, new progreessTmp.PercentMeter2(progress.OnPercent2));
                        topDocument.MeterProgress.stop();
                        progress.Dispose();
                    }
                }
                else if (filename.EndsWith(".vdi", StringComparison.CurrentCultureIgnoreCase)
                    || filename.EndsWith(".vdp", StringComparison.CurrentCultureIgnoreCase)
                    || filename.EndsWith(".vdf", StringComparison.CurrentCultureIgnoreCase))
                {
                    progreessTmp progress = new progreessTmp(topDocument);
                    topDocument.MeterProgress.start("Exporting Drawing File...", 100L);
                    success = OpenVDF.ConversionUtilities.OpenVdf_SaveFromStream(filename, doc, new progreessTmp.PercentMeter2(progress.OnPercent2));
                    topDocument.MeterProgress.stop();
                    progress.Dispose();
                }
                else if (filename.EndsWith(".skp", StringComparison.CurrentCultureIgnoreCase))
                {
                    success = vdxFcnv.ConversionUtilities.SaveSKP(doc, filename);
                }
                else if (filename.EndsWith(".stl", StringComparison.CurrentCultureIgnoreCase))
                {
                    success = vdxFcnv.ConversionUtilities.SaveSTL(doc, filename);
                }
            }
            // Extensions with no branch return false.
            return success;
        }
    }
}
