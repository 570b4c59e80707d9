/*
 * Numeric codes for the kind of change an audit entry records.
 */
namespace Lantelin.Cloud.Lib.MsSql.Enums;

public enum AuditInfoActionTypeEnum
{
    Insert = 1,
    Update = 2,
    Delete = 3
}
