/*
 * Validates address book entries: contact fields have length limits, a name is required, and the
 * customer and group references must be set. Each rule carries a Swedish display name for its
 * error messages.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class AddressbookEntityValidator : ValidationBase<AddressbookEntity>
{
    public AddressbookEntityValidator()
    {
        // Email is optional, because a null value passes EmailAddress, but any value that is given
        // must have the form of an address.
        RuleFor(x => x.Email)
            .EmailAddress().MaximumLength(250)
            .WithName("E-postadress");

        RuleFor(x => x.MobileNumber)
            .MaximumLength(50)
            .WithName("Mobilnummer");

        RuleFor(x => x.OfficeNumber)
            .MaximumLength(50)
            .WithName("Kontorsnummer");

        RuleFor(x => x.Name)
            .NotEmpty().MaximumLength(250)
            .WithName("Namn");

        RuleFor(x => x.CustomerId)
            .NotNull().GreaterThan(0)
            .WithName("KundId");

        // NotEqual(0) rejects only zero, so unlike CustomerId a negative group id such as -1
        // passes.
        RuleFor(x => x.AddressbookGroupId)
            .NotNull().NotEqual(0)
            .WithName("Grupp");
    }
}
