/*
 * Requires a fax user's email to be present and email-shaped. It caps the mobile number at 50
 * characters.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class FaxUserEntityValidator : ValidationBase<FaxUserEntity>
{
	public FaxUserEntityValidator()
	{
		RuleFor(x => x.Email).EmailAddress().NotEmpty().WithName("E-postadress");
		RuleFor(x => x.MobileNumber).MaximumLength(50).WithName("Mobilnummer");
	}
}
