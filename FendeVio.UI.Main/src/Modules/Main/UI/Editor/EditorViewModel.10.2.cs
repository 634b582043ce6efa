/*
 * Declares Prism pub/sub events used by the editor, two without a payload and one carrying a bool.
 * It also defines OpenJobResult, which holds either an opened job or a failure type and message;
 * the constructor used decides which side is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Editor;

public class AvailableVendorsChangedEvent : PubSubEvent { }
public class PartAddedEvent : PubSubEvent { }
internal class OpenJobResult
{
    public OpenJobResult(Job job)
    {
        // Succeeded stays false for the failure constructor, which also leaves Job null.
        Succeeded = true;
        Job = job;
    }

    public OpenJobResult(string failureType, string failureMessage)
    {
        FailureType = failureType;
        FailureMessage = failureMessage;
    }

    public Job? Job { get; set; }

    public bool Succeeded { get; set; }

    public string FailureType { get; set; }

    public string FailureMessage { get; set; }
}

public class FractionDecimalChangedEvent : PubSubEvent<bool> { }
