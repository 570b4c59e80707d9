/*
 * Validates per-region RPS zone prices with the same checks as the country prices, using Region in
 * place of Country and also requiring a Value.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class BillingRpsZonesPriceEntityValidator : ValidationBase<BillingRpsZonesPriceEntity>
{
    public BillingRpsZonesPriceEntityValidator()
    {
        RuleFor(m => m.Region).NotEmpty().MaximumLength(50);
        // NotEmpty rejects null and zero, and GreaterThan(0) also rejects negative values such as
        // -1.
        RuleFor(m => m.PriceType).NotEmpty().NotNull().GreaterThan(0);
        RuleFor(m => m.DestinationRegion).MaximumLength(50);
        RuleFor(m => m.StartDate).NotEmpty().NotNull();
        RuleFor(m => m.Value).NotEmpty().NotNull();
    }
}
