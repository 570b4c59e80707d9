/*
 * Checks a report's customer and interval. Email and schedule are required only for reports marked
 * Active.
 */
using FluentValidation;
using CloudDAL.Adapter54.EntityClasses;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class ReportEntityValidator : ValidationBase<ReportEntity>
{
    public ReportEntityValidator()
    {
        RuleFor(x => x.CustomerId).NotNull();
        RuleFor(x => x.Range).NotEmpty().WithName("Intervall");
        // When gates the whole preceding chain, so an inactive report skips both the email and
        // schedule checks.
        RuleFor(m => m.Email).NotEmpty().WithMessage("E-post måste anges with schemalagd rapport").When(m => m.Active);
        RuleFor(m => m.CronSchedule).NotEmpty().WithName("Schema").When(m => m.Active);
    }
}
