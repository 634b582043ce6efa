/*
 * Records one cut that is too long for its stock. The constructor copies the cut's identifying
 * fields next to the stock length and both clean-up lengths.
 */
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
  public class CutLengthError
  {
    /// <summary>
    /// The cut must not be null, because its fields are read here.
    /// </summary>
    public CutLengthError(CutListItem cut, float stockLength, double cleanUpStart, double cleanUpEnd) {
      Cut = cut;
      ElevationId = cut.ElevationId;
      PartNumber = cut.PartNumber;
      Label = cut.Label;
      Length = cut.Length;
      StockLength = stockLength;
      CleanUpStart = cleanUpStart;
      CleanUpEnd = cleanUpEnd;
    }

    public CutListItem Cut { get; }
    public string ElevationId { get; }
    public string PartNumber { get; }
    public string Label { get; }
    public double Length { get; }
    public float StockLength { get; }
    public double CleanUpStart { get; }
    public double CleanUpEnd { get; }
    /// <summary>
    /// Stock minus both clean-ups and the cut: stock 240, clean-ups 1 and 1, and a cut of 245 give
    /// -7.
    /// </summary>
    public double AmountTooLong { get { return StockLength - (CleanUpStart + CleanUpEnd + Length); } }
  }
}
