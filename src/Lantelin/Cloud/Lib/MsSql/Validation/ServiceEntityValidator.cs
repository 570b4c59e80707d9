/*
 * Accepts a service only if its ICC and IMSI are non-empty and each matches an existing SIM card
 * record. The async rules mean the validator must be run with ValidateAsync.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;
using System.Threading.Tasks;

namespace Lantelin.Cloud.Lib.MsSql.Validation;
public class ServiceEntityValidator : ValidationBase<ServiceEntity>
{
	public ServiceEntityValidator()
	{
		// Cascade Stop ends the chain at the first failure, so an empty ICC never reaches the
		// async database lookup.
		RuleFor(x => x.Icc).Cascade(CascadeMode.Stop).NotEmpty().MustAsync(async (value, cancellation) => await IsIccAsync(value));
		RuleFor(x => x.Imsi).Cascade(CascadeMode.Stop).NotEmpty().MustAsync(async (value, cancellation) => await IsImsiAsync(value));
	}

	private async Task<bool> IsIccAsync(string VerifyIcc)
	{
		// Only an OK result with non-null data counts as a match. An error result is treated like
		// a missing SIM card, so it fails validation instead of throwing.
		var res = await UnitiModule.Get<SimCardEntity>(_ => _.Iccid == VerifyIcc);
		if (res.ResultType == Lantelin.Cloud.Core.Results.ResultType.OK && res.Data is not null) return true;
		return false;
	}

	private async Task<bool> IsImsiAsync(string VerifyImsi)
	{
		var res = await UnitiModule.Get<SimCardEntity>(_ => _.Imsi == VerifyImsi);
		if (res.ResultType == Lantelin.Cloud.Core.Results.ResultType.OK && res.Data is not null) return true;
		return false;
	}
}
