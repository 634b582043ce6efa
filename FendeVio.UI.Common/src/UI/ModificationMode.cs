namespace FendeVio.UI.Common.UI{public enum ModificationMode{Create,Edit,ReadOnly,None}}
