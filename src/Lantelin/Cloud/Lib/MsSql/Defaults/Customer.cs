/*
 * Extension method that fills a CustomerEntity with fixed defaults: active, Swedish language, the
 * default no-answer timeout, SIP trunk, company customer type and server id.
 */
using Lantelin.Cloud.Lib.MsSql.Enums;
using CloudDAL.Adapter54.EntityClasses;

namespace Lantelin.Cloud.Lib.MsSql.Defaults
{
    public static class Customer
    {
        /// <summary>
        /// Set default values for CustomerEntity
        /// </summary>
        public static void Default(this CustomerEntity entity)
        {
            // Every assignment is unconditional, so values set before this call are replaced.
            entity.Active = true;
            entity.DefaultLanguage = "sv";
            entity.DefaultNoanswerTimeout = 25;
            entity.DefaultSipTrunk = "system.Tele2Proxy";
            entity.CustomerType = (byte)CustomerTypeEnum.Company;
            entity.ServerId = 35;
        }
    }
}
