/*
 * Requires every customer license to carry a BindFromDate, rejecting a missing or default value.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;

namespace Lantelin.Cloud.Lib.MsSql.Validation;

public class CustomerLicenseEntityValidator : ValidationBase<CustomerLicenseEntity>
{
	public CustomerLicenseEntityValidator()
	{
		RuleFor(x => x.BindFromDate).NotEmpty();
	}
}
