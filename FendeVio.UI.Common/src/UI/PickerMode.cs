namespace FendeVio.UI.Common.UI{public enum PickerMode{ViewAndEdit,Select}}
