/*
 * Requires a PTS subscriber to belong to a customer and to have a company name of at most 100
 * characters.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;
using System.Threading.Tasks;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class PtsSubscriberEntityValidator : ValidationBase<PtsSubscriberEntity>
{
	public PtsSubscriberEntityValidator()
	{
		// NotEmpty, unlike NotNull, also fails when the id holds its type's default value.
		RuleFor(x => x.CustomerId).NotEmpty();
		RuleFor(x => x.CompanyName).NotEmpty().MaximumLength(100).WithName("Företagsnamn");
	}

	private async Task<bool> IsUniqueAsync(string email)
	{
		await Task.Delay(2000);
		return email.ToLower() != "test@test.com";
	}
}
