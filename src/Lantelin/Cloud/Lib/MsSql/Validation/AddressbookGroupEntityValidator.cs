/*
 * Validates address book groups. The name is required and may have at most 150 characters, and the
 * customer id must be positive; error messages use Swedish display names.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class AddressbookGroupEntityValidator : ValidationBase<AddressbookGroupEntity>
{
    public AddressbookGroupEntityValidator()
    {
        RuleFor(x => x.Name)
            .NotEmpty()
            .MaximumLength(150)
            .WithName("Namn");

        RuleFor(x => x.CustomerId)
            .NotNull().GreaterThan(0)
            .WithName("KundId");
    }
}
