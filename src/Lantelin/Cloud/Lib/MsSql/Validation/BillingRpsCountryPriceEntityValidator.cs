/*
 * Validates per-country RPS prices: the country is required and limited to 50 characters, the
 * price type must be positive, and the start date must be set.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class BillingRpsCountryPriceEntityValidator : ValidationBase<BillingRpsCountryPriceEntity>
{
    public BillingRpsCountryPriceEntityValidator()
    {
        RuleFor(m => m.Country).NotEmpty().MaximumLength(50);
        RuleFor(m => m.PriceType).NotNull().GreaterThan(0);
        RuleFor(m => m.DestinationRegion).MaximumLength(50);
        RuleFor(m => m.StartDate).NotEmpty().NotNull();
    }
}
