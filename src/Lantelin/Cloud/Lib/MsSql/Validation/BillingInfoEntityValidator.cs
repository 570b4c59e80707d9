/*
 * Checks billing settings: the customer and billing type must be present, credit time, limit and
 * warning must fall in fixed ranges, and an email is required for one billing type.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class BillingInfoEntityValidator : ValidationBase<BillingInfoEntity>
{
    public BillingInfoEntityValidator()
    {
        RuleFor(x => x.CustomerId).NotNull();

        // The bounds are inclusive, so 10 and 30 pass while 9 and 31 fail.
        RuleFor(x => x.BillingCreditTime)
            .InclusiveBetween(10, 30)
            .WithName("Kreditgräns");

        RuleFor(x => x.CreditLimit)
            .InclusiveBetween(100, 10000)
            .WithName("Kreditgräns");

        RuleFor(x => x.CreditWarning)
            .InclusiveBetween(100, 10000)
            .WithName("Kreditvarning");

        // The When clause controls NotEmpty: with BillingType 1 an empty email fails, and every
        // other type accepts it.
        RuleFor(x => x.Email)
            .NotEmpty().When(m => m.BillingType == 1);

        RuleFor(x => x.BillingType).NotNull();
    }
}
