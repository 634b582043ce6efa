/*
 * Counterpart match outcomes, with implicit values starting from zero at None.
 */
namespace FendeVio.Models {
    public enum CalvobexCounterpartMatch {
        None,
        Linked,
        SameName,
        SeveralLinked,
        NameTaken
    }
}
