/*
 * Declares no rules of its own, so it adds no checks to common entities.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class CommonEntityValidator : ValidationBase<CommonEntityBase>
{
    public CommonEntityValidator()
    {
    }
}
