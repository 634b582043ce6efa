/*
 * Carries the mode, scope and template that OperableWindowTemplateAddViewModel reads from the
 * "request" navigation parameter; Edit mode requires a template, while Create may pass null.
 */
using System;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.OperableWindows;

public class OperableWindowTemplateAddNavigationRequest
{
    public OperableWindowTemplateAddNavigationRequest(ModificationMode mode, ObjectScope scope, OperableWindowTemplateViewModel wt)
    {
        Mode = mode;
        WindowTemplate = wt;
        Scope = scope;
        
        // Checked only at construction; the public setters can still clear WindowTemplate
        // afterwards.
        if (Mode == ModificationMode.Edit && WindowTemplate == null)
            throw new InvalidOperationException("WindowTemplate must be provided when in ModificationMode.Edit OperableWindowTemplateAddNavigationRequest ");
    }
    
    public  ModificationMode Mode { get; set; }
    public OperableWindowTemplateViewModel? WindowTemplate { get; set; }
    
    public ObjectScope Scope { get; set; }
}
