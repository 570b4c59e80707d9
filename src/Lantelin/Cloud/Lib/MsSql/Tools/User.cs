/*
 * Extension on UnitiService that finds a user from an address written as extension@domain. It
 * matches the extension and the customer's domain name, always prefetches the customer, and
 * prefetches the customer's server as well when FetchServer is true.
 */
using CloudDAL.Adapter54.EntityClasses;
using CloudDAL.Adapter54.HelperClasses;
using SD.LLBLGen.Pro.LinqSupportClasses;

namespace Lantelin.Cloud.Lib.MsSql.Tools
{
	public static class User
	{
		public static async Task<UserEntity> GetUserEntry(this UnitiService unitiService, string UserWithDomain, bool FetchServer=false)
		{
			string[] User_Domain = UserWithDomain.Split('@');
			// Input without exactly one '@', such as "100" or "a@b@c", returns null without
			// querying. A null Get result also yields null.
			if (User_Domain.Count() == 2)
			{
				var extension = User_Domain[0];
				var DomainName = User_Domain[1];
				if (FetchServer) return (await unitiService.Get((UserEntity _) => _.Customer.DomainName == DomainName && _.Extension == extension, (p)=>p.Prefetch((c)=>c.Customer).SubPath(s=>s.Prefetch(_=>_.Server))))?.Data;
				return (await unitiService.Get((UserEntity _) => _.Customer.DomainName == DomainName && _.Extension == extension, (p)=>p.Prefetch((c)=>c.Customer)))?.Data;

			}
			return null;
		}
	}
}
