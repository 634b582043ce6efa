/*
 * Kinds of audited change, single or bulk: create, update, delete.
 */
namespace FendeVio.Models
{
	public enum AuditAction
	{
		Create,
		Update,
		Delete,
		BulkCreate,
		BulkUpdate,
		BulkDelete
	}
}
