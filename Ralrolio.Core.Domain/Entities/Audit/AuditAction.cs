/*
 * Kinds of change an Audit records: insert, update or delete.
 */
namespace Ralrolio.Core.Domain.Entities.Audit
{
    public enum AuditAction
    {
        Insert,
        Update,
        Delete
    }
}
