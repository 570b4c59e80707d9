/*
 * Requires only a non-blank name; a billing price list has no other checks.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class BillingPrielistEntityValidator : ValidationBase<BillingPricelistEntity>
{
    public BillingPrielistEntityValidator()
    {
        RuleFor(x => x.Name).NotEmpty();
    }
}
