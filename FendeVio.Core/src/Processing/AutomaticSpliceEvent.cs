/*
 * A Prism pub/sub event whose payload carries cut-length errors grouped under keys of type Object.
 * The groups are held in a public field, not a property.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Core.Processing
{
  public class AutomaticSpliceEvent : PubSubEvent<AutomaticSpliceEventArgs> { }

  public class AutomaticSpliceEventArgs
  {
    public IEnumerable<IGrouping<Object, CutLengthError>> GroupedCutLengthErrors;
    public AutomaticSpliceEventArgs(IEnumerable<IGrouping<Object, CutLengthError>> groupedCutLengthErrors)
    {
      GroupedCutLengthErrors = groupedCutLengthErrors;
    }
  }
}
