/*
 * Registers FluentValidation rules for address entities in the constructor, so each validation run
 * checks these fields.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class AddressEntityValidator : ValidationBase<AddressEntity>
{
    public AddressEntityValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only codes, and Length then requires 5 to 16
        // characters, so "1234" fails.
        RuleFor(x => x.PostalCode).NotEmpty().Length(5, 16);
        RuleFor(x => x.Address1).NotEmpty().Length(1, 120);
        RuleFor(x => x.Address2).MaximumLength(120);
        RuleFor(x => x.City).MaximumLength(100);
        RuleFor(x => x.Country).MaximumLength(50);
        RuleFor(x => x.AddressType).NotNull();
    }
}
