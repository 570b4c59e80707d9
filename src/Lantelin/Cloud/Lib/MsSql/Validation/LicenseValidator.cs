/*
 * Checks a license for a type, a name and a start date, with field names taken from a localizer.
 */
using Lantelin.Cloud.Core.Class;
using FluentValidation;
using Microsoft.Extensions.Localization;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class LicenseValidator : ValidationBase<License>
{
    public LicenseValidator(IStringLocalizer<License> localizer)
    {
        // The lambda form of WithName looks up the display name each time a message is built, so
        // the name follows the culture active at validation time.
        RuleFor(x => x.LicenseType)
          .NotNull()
          .WithName(x => localizer["Produkt"]);

        RuleFor(x => x.Name)
          .NotEmpty()
          .WithName(x => localizer["Namn"]);

        RuleFor(x => x.StartDate)
          .NotNull()
          .WithName(x => localizer["Startdatum"]);
    }
}
