/*
 * Checks a customer record before it is saved: required fields, length limits and an
 * organisation-number format. Each RuleFor adds an independent rule, so a single validation run
 * reports every failing property at once.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;
using System.Threading;
using System.Threading.Tasks;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class CustomerEntityValidator : ValidationBase<CustomerEntity>
{
	public CustomerEntityValidator()
	{
		RuleFor(x => x.CustomerId).NotNull();
		RuleFor(x => x.DomainName).NotEmpty().MaximumLength(50).WithName("Domännamn");
		RuleFor(x => x.Name).NotEmpty().MaximumLength(100).WithName("Namn");
		RuleFor(x => x.Description).MaximumLength(250).WithName("Beskrivning");
		RuleFor(x => x.ButiksNummer).MaximumLength(20).WithName("Butiks Nummer");
		RuleFor(x => x.MainNumber).MaximumLength(50).WithName("Huvudnummer");
		RuleFor(x => x.RiksNummer).MaximumLength(4).WithName("Riktnummer");
		RuleFor(x => x.ServerId).NotNull().WithName("Server");
		RuleFor(x => x.DefaultLanguage).NotNull().WithName("Språk");
		RuleFor(x => x.DefaultSipTrunk).NotEmpty().WithName("Gateway");
		// NotEmpty also rejects a type's default value, so if this timeout is numeric, a timeout
		// of 0 fails here.
		RuleFor(x => x.DefaultNoanswerTimeout).NotEmpty().WithName("Timeout vid inget svar");
		// The pattern takes 6–8 digits, at most one separator, then exactly 4 digits. For example,
		// "556677-1234" and "5566771234" pass, but "55667-1234" fails because it has only 5
		// leading digits. The separator may be any one of '-', '|', '(', ')' or a whitespace
		// character.
		RuleFor(x => x.OrgNr).NotEmpty().Matches(@"^\d{6,8}[-|(\s)]{0,1}\d{4}$").MaximumLength(20);
		RuleFor(x => x.ContactPersonName).MaximumLength(50);
		RuleFor(x => x.ContactPersonNumber).MaximumLength(50);
		RuleFor(x => x.CustomerType).NotNull();
	}

	private async Task<bool> IsUniqueAsync(string email)
	{
		await Task.Delay(2000);
		return email.ToLower() != "test@test.com";
	}
}
