/*
 * Holds one CAD file's resource name, size and upload time for display, with FileName read from
 * the resource name's ResourceName; FromModel copies a CadDetailHeader's three values.
 */
using System;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Cad;

public class CadDetailHeaderViewModel
{
    public CadDetailHeaderViewModel(FendeVioResourceName wrn, long size, DateTime uploadedAt)
    {
        Wrn = wrn;
        Size = size;
        UploadedAt = uploadedAt;
    }

    public FendeVioResourceName Wrn { get; set; }

    public string FileName => Wrn.ResourceName;

    public long Size { get; set; }

    public DateTime UploadedAt { get; }

    public static CadDetailHeaderViewModel FromModel(CadDetailHeader cadHeader) =>
        new(cadHeader.FileName, cadHeader.Size, cadHeader.UploadedAt);
}
