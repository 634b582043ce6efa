namespace FendeVio.UI.Common.UI{public enum ObjectScope{Catalog,Job,InMemory}}
