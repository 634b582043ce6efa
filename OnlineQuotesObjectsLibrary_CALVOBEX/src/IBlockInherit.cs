/*
 * Declares a contract with a single read-only integer property, CreateProduct.
 */
using System.Windows.Forms;

namespace OnlineQuotesObjectsLibrary_CALVOBEX {
    public interface IBlockInherit {
        int CreateProduct { get; }
    }
}
