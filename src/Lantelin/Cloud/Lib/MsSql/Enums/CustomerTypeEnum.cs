/*
 * Customer types; Company has the value 1, so 0 names no member.
 */
namespace Lantelin.Cloud.Lib.MsSql.Enums;

public enum CustomerTypeEnum
{
    Company = 1
}
