/*
 * Validates price list destinations, which need a positive price list id, a start date, and either
 * a code or a destination group.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class BillingPriceListDestinationEntityValidator : ValidationBase<BillingPriceListDestinationEntity>
{
    public BillingPriceListDestinationEntityValidator()
    {
        // With the next rule, this requires Code, DestinationGroup or both to be non-empty; if
        // both are empty, both rules report an error.
        RuleFor(m => m.Code).NotEmpty().When(m => String.IsNullOrEmpty(m.DestinationGroup));
        RuleFor(m => m.DestinationGroup).NotEmpty().When(m => String.IsNullOrEmpty(m.Code));
        RuleFor(m => m.BillingPriceListId).NotNull().GreaterThan(0);
        RuleFor(m => m.ValidFrom).NotEmpty().NotNull();
    }
}
