// The namespace of this assembly's pop-up (toast) helpers. The toast types themselves
// (CustomNotification, CustomDisplayPart, ToasterAware, ...) live in FendeVio.UI.Common.UI.
namespace FendeVio.UI.Common.Popups
{
}
