/*
 * Kinds of audited change, each as a single or a bulk operation.
 */
namespace FendeVio.Models {
    public enum AuditAction {
        Create,
        Update,
        Delete,
        BulkCreate,
        BulkUpdate,
        BulkDelete
    }
}
