using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.CoverPage
{
	/// <summary>
	/// Used for comparison since the original contains GUI objects that don't belong
	/// in the backend. Also, there's no point in having a templaate per Jonb.
	/// </summary>
	public class CoverPageProfileForDiffComparision
	{
        public CoverPageProfileForDiffComparision(CoverPageProfileViewModel cpvm)
        {
			Name = cpvm.Name;
			FileName = cpvm.FileName;
			Attributes = cpvm.Attributes.Select(a => a.ToModel()).ToList();
			// Images are compared only by byte length, and empty or missing images are skipped.
			// Two different images of equal length therefore compare as unchanged.
			ImageByteSizes = cpvm.ImageMapping
							?.Where(i => i.RawBytes != null && i.RawBytes.Length >0)
							.Select(i => i.RawBytes.Length)
							.ToList()
							?? new List<int>();
			PrinterName = cpvm.SelectedPrinter;
			// An absent paper size becomes an empty name with 0 x 0, so snapshots without a paper
			// size all compare as equal on paper.
			PaperName = cpvm.SelectedPaperSize?.PaperName ?? "";
			PaperWidth = cpvm.SelectedPaperSize?.PaperSize.Width ?? 0;
			PaperHeight = cpvm.SelectedPaperSize?.PaperSize.Height ?? 0;
			IsLandscape = cpvm.IsLandscape;
			TopMargin = cpvm.TopMargin;
		}
        public string Name { get; set; } 
		public string FileName { get; set; }
		public List<CoverPageAttribute> Attributes { get; set; }
		public List<int> ImageByteSizes { get; set; }
		public string PrinterName { get; set; }
		public string PaperName { get; set; }
		public int PaperWidth { get; set; }
		public int PaperHeight { get; set; }
		public bool IsLandscape { get; set; }
		public double TopMargin { get; set; }
	}
}
