/*
 * FluentValidation rules for UserEntity, plus a base class that turns a validator into a
 * per-property check function. The user rules require an extension and at least one of first or
 * last name. An email must be well formed only when one is given, and a 4 to 6 character PIN is
 * required when voicemail is enabled. ValidateValue validates just one named property and returns
 * its error messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;
using FluentValidation.Validators;

namespace Lantelin.Cloud.Lib.MsSql.Validation
{
	public class UserEntityValidator : ValidationBase<UserEntity>
	{
		public UserEntityValidator()
		{
			RuleFor(x => x.Extension).NotEmpty();
			// A name is required only when the other one is empty. When applies to the validators
			// before it, so the 50 character limit holds in every case.
			RuleFor(x => x.Firstname).NotEmpty().When(m => string.IsNullOrEmpty(m.Lastname)).MaximumLength(50)
				.WithName("Förnamn");
			RuleFor(x => x.Lastname).NotEmpty().When(m => string.IsNullOrEmpty(m.Firstname)).MaximumLength(50)
				.WithName("Efternamn");
			RuleFor(x => x.Email).EmailAddress(EmailValidationMode.AspNetCoreCompatible).When(m => !string.IsNullOrEmpty(m.Email))
				.WithName("E-postadress");
			RuleFor(x => x.MobileNumber).MaximumLength(50).WithName("Mobilnummer");
			// Each When guards the validators before it, so a user with voicemail disabled skips
			// every PIN check.
			RuleFor(x => x.VmPassword).NotEmpty().When(m => m.VmEnabled).MinimumLength(4).When(m => m.VmEnabled).MaximumLength(6).When(m => m.VmEnabled).WithName("PIN");
		}

		private async Task<bool> IsUniqueAsync(string email)
		{
			await Task.Delay(2000);
			return email.ToLower() != "test@test.com";
		}
	}

	public class ValidationBase<T> : AbstractValidator<T>
	{
		public Func<object, string, Task<IEnumerable<string>>> ValidateValue(bool ReadOnly = false) => async (model, propertyName) =>
		{
			// Read-only use returns no errors without running any rule.
			if (ReadOnly) return Array.Empty<string>();
			// The model must be a T for the cast to work. IncludeProperties limits the run to
			// rules for propertyName.
			var result = await ValidateAsync(ValidationContext<T>.CreateWithOptions((T)model, x => x.IncludeProperties(propertyName)));
			if (result.IsValid) return Array.Empty<string>();
			return result.Errors.Select(e => e.ErrorMessage);
		};
	}
}
