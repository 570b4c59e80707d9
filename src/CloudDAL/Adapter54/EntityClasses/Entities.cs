/*
 * Declares the entity classes that the data layer queries and saves. Each scalar property is kept
 * as an entity field through GetValue and SetValue, and each class marks its primary key with the
 * [Key] attribute. Most keys are ints; only ButtonActionEntity has a string key. Two classes also
 * carry a plain navigation property: CustomerEntity reaches its ServerEntity through ServerId and
 * Server, and UserEntity reaches its CustomerEntity through CustomerId and Customer, so a query
 * can go from a user to the server of its customer. Several other classes hold a CustomerId value
 * with no navigation property beside it.
 */
using System.ComponentModel.DataAnnotations;

namespace CloudDAL.Adapter54.EntityClasses
{
    public partial class AuditInfoEntity : CommonEntityBase
    {
        /// <summary>
        /// Primary key of an audit row; the example program reads all audit rows back through
        /// GetAll and prints one line for each.
        /// </summary>
        [Key] public int AuditInfoId { get => GetValue<int>(); set => SetValue(value); }
        /// <summary>
        /// The example program prints only the time of day of this value, through the T format.
        /// </summary>
        public DateTime ActionDateTime { get => GetValue<DateTime>(); set => SetValue(value); }
        /// <summary>
        /// Kept as an int; the example program casts it to AuditInfoActionTypeEnum to print the
        /// member name, and a value with no matching member prints as its number.
        /// </summary>
        public int AuditActionTypeId { get => GetValue<int>(); set => SetValue(value); }
        public string AffectedEntityName { get => GetValue<string>(); set => SetValue(value); }
        public string ChangedBy { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// A string, so it can hold the int key of most entities as well as the string key of
        /// ButtonActionEntity.
        /// </summary>
        public string PrimaryKeyValue { get => GetValue<string>(); set => SetValue(value); }
        public string ActionData { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class ServerEntity : CommonEntityBase
    {
        /// <summary>
        /// The example program saves a new ServerEntity without setting this key, then takes the
        /// key from the saved result's Data to link a customer to that server.
        /// </summary>
        [Key] public int ServerId { get => GetValue<int>(); set => SetValue(value); }
    }

    public partial class CustomerEntity : CommonEntityBase
    {
        /// <summary>
        /// The example program reads this after the first save to print it and to set
        /// UserEntity.CustomerId, so it relies on the save filling in the key on this same object.
        /// </summary>
        [Key] public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
        public bool Active { get => GetValue<bool>(); set => SetValue(value); }
        public string DefaultLanguage { get => GetValue<string>(); set => SetValue(value); }
        public string DefaultSipTrunk { get => GetValue<string>(); set => SetValue(value); }
        public string DomainName { get => GetValue<string>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// The example program changes only this after the first save and then saves the same
        /// object again.
        /// </summary>
        public string Description { get => GetValue<string>(); set => SetValue(value); }
        public string ButiksNummer { get => GetValue<string>(); set => SetValue(value); }
        public string MainNumber { get => GetValue<string>(); set => SetValue(value); }
        public string RiksNummer { get => GetValue<string>(); set => SetValue(value); }
        public string OrgNr { get => GetValue<string>(); set => SetValue(value); }
        public string ContactPersonName { get => GetValue<string>(); set => SetValue(value); }
        public string ContactPersonNumber { get => GetValue<string>(); set => SetValue(value); }
        public int DefaultNoanswerTimeout { get => GetValue<int>(); set => SetValue(value); }
        /// <summary>
        /// A byte, so it holds 0 to 255, and a value from an int-based enum such as
        /// CustomerTypeEnum needs a cast to be stored here.
        /// </summary>
        public byte CustomerType { get => GetValue<byte>(); set => SetValue(value); }
        /// <summary>
        /// Holds the key of the customer's ServerEntity; the example program copies it from a saved
        /// server.
        /// </summary>
        public int ServerId { get => GetValue<int>(); set => SetValue(value); }
        /// <summary>
        /// A plain property, not an entity field, so it does not go through SetValue. It stays null
        /// unless it is assigned or filled by a query that includes it, as the example program
        /// expects when it reads user.Customer.Server.
        /// </summary>
        public ServerEntity Server { get; set; }
    }

    public partial class UserEntity : CommonEntityBase
    {
        /// <summary>
        /// The example program prints this key after looking the user up by extension and domain.
        /// </summary>
        [Key] public int UserId { get => GetValue<int>(); set => SetValue(value); }
        /// <summary>
        /// Holds the key of the user's CustomerEntity; the example program sets it from a saved
        /// customer before saving the user.
        /// </summary>
        public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
        public string Extension { get => GetValue<string>(); set => SetValue(value); }
        public string Firstname { get => GetValue<string>(); set => SetValue(value); }
        public string Lastname { get => GetValue<string>(); set => SetValue(value); }
        public string Email { get => GetValue<string>(); set => SetValue(value); }
        public string MobileNumber { get => GetValue<string>(); set => SetValue(value); }
        public string VmPassword { get => GetValue<string>(); set => SetValue(value); }
        public bool VmEnabled { get => GetValue<bool>(); set => SetValue(value); }
        /// <summary>
        /// A plain property like CustomerEntity.Server, so it is null unless assigned or loaded.
        /// The example program reads Customer.Name and Customer.Server through it, so its lookup
        /// must load both levels.
        /// </summary>
        public CustomerEntity Customer { get; set; }
    }

    public partial class DiversionEntity : CommonEntityBase
    {
        [Key] public int DiversionId { get => GetValue<int>(); set => SetValue(value); }
        public string CalandarSyncUniqueId { get => GetValue<string>(); set => SetValue(value); }
        public string CalandarSyncChangeKey { get => GetValue<string>(); set => SetValue(value); }
        public string AddedBy { get => GetValue<string>(); set => SetValue(value); }
        public string ChangeBy { get => GetValue<string>(); set => SetValue(value); }
        public bool KeepExtensionOpen { get => GetValue<bool>(); set => SetValue(value); }
        public bool Sensitiv { get => GetValue<bool>(); set => SetValue(value); }
        /// <summary>
        /// Both dates are non-nullable, so there is no null for a date that was never set.
        /// </summary>
        public DateTime AddedDate { get => GetValue<DateTime>(); set => SetValue(value); }
        public DateTime ChangeDate { get => GetValue<DateTime>(); set => SetValue(value); }
    }

    public partial class ButtonActionEntity : CommonEntityBase
    {
        /// <summary>
        /// The only string key among these entities. ButtonActionPersistence finds the entity for a
        /// DTO by equality on this value, and ButtonActionFields declares a field of the same name.
        /// </summary>
        [Key] public string ButtonSerialNumber { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// Nullable, unlike the CustomerId of the other entities here, so a button row may have no
        /// customer; ButtonActionPersistence copies it both ways unchanged.
        /// </summary>
        public int? CustomerId { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class BillingSmsEntity : CommonEntityBase
    {
        /// <summary>
        /// BillingSmsFields declares a field of the same name and type.
        /// </summary>
        [Key] public int BillingSmsId { get => GetValue<int>(); set => SetValue(value); }
    }

    public partial class SimCardEntity : CommonEntityBase
    {
        [Key] public int SimCardId { get => GetValue<int>(); set => SetValue(value); }
        public string Iccid { get => GetValue<string>(); set => SetValue(value); }
        public string Imsi { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class ServiceEntity : CommonEntityBase
    {
        [Key] public int ServiceId { get => GetValue<int>(); set => SetValue(value); }
        public string Icc { get => GetValue<string>(); set => SetValue(value); }
        public string Imsi { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class AddressEntity : CommonEntityBase
    {
        [Key] public int AddressId { get => GetValue<int>(); set => SetValue(value); }
        public string PostalCode { get => GetValue<string>(); set => SetValue(value); }
        public string Address1 { get => GetValue<string>(); set => SetValue(value); }
        public string Address2 { get => GetValue<string>(); set => SetValue(value); }
        public string City { get => GetValue<string>(); set => SetValue(value); }
        public string Country { get => GetValue<string>(); set => SetValue(value); }
        public int? AddressType { get => GetValue<int?>(); set => SetValue(value); }
    }

    public partial class AddressbookEntity : CommonEntityBase
    {
        [Key] public int AddressbookId { get => GetValue<int>(); set => SetValue(value); }
        public string Email { get => GetValue<string>(); set => SetValue(value); }
        public string MobileNumber { get => GetValue<string>(); set => SetValue(value); }
        public string OfficeNumber { get => GetValue<string>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
        /// <summary>
        /// Holds the key of an AddressbookGroupEntity by value only; this class has no navigation
        /// property for it.
        /// </summary>
        public int AddressbookGroupId { get => GetValue<int>(); set => SetValue(value); }
    }

    public partial class AddressbookGroupEntity : CommonEntityBase
    {
        [Key] public int AddressbookGroupId { get => GetValue<int>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
        public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
    }

    public partial class BillingInfoEntity : CommonEntityBase
    {
        [Key] public int BillingInfoId { get => GetValue<int>(); set => SetValue(value); }
        public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
        public int BillingCreditTime { get => GetValue<int>(); set => SetValue(value); }
        public int CreditLimit { get => GetValue<int>(); set => SetValue(value); }
        public int CreditWarning { get => GetValue<int>(); set => SetValue(value); }
        public int BillingType { get => GetValue<int>(); set => SetValue(value); }
        public string Email { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class BillingPricelistEntity : CommonEntityBase
    {
        [Key] public int BillingPricelistId { get => GetValue<int>(); set => SetValue(value); }
        public string Name { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class BillingPriceListDestinationEntity : CommonEntityBase
    {
        [Key] public int BillingPriceListDestinationId { get => GetValue<int>(); set => SetValue(value); }
        public string Code { get => GetValue<string>(); set => SetValue(value); }
        public string DestinationGroup { get => GetValue<string>(); set => SetValue(value); }
        public int BillingPriceListId { get => GetValue<int>(); set => SetValue(value); }
        public DateTime ValidFrom { get => GetValue<DateTime>(); set => SetValue(value); }
    }

    public partial class BillingRpsCountryPriceEntity : CommonEntityBase
    {
        [Key] public int BillingRpsCountryPriceId { get => GetValue<int>(); set => SetValue(value); }
        public string Country { get => GetValue<string>(); set => SetValue(value); }
        public string DestinationRegion { get => GetValue<string>(); set => SetValue(value); }
        public int PriceType { get => GetValue<int>(); set => SetValue(value); }
        public DateTime StartDate { get => GetValue<DateTime>(); set => SetValue(value); }
    }

    public partial class BillingRpsZonesPriceEntity : CommonEntityBase
    {
        [Key] public int BillingRpsZonesPriceId { get => GetValue<int>(); set => SetValue(value); }
        public string Region { get => GetValue<string>(); set => SetValue(value); }
        public string DestinationRegion { get => GetValue<string>(); set => SetValue(value); }
        public int PriceType { get => GetValue<int>(); set => SetValue(value); }
        public DateTime StartDate { get => GetValue<DateTime>(); set => SetValue(value); }
        /// <summary>
        /// A decimal, so values keep exact base-10 digits instead of the rounding a double would
        /// give.
        /// </summary>
        public decimal Value { get => GetValue<decimal>(); set => SetValue(value); }
    }

    public partial class CustomerLicenseEntity : CommonEntityBase
    {
        [Key] public int CustomerLicenseId { get => GetValue<int>(); set => SetValue(value); }
        public DateTime BindFromDate { get => GetValue<DateTime>(); set => SetValue(value); }
    }

    public partial class FaxUserEntity : CommonEntityBase
    {
        [Key] public int FaxUserId { get => GetValue<int>(); set => SetValue(value); }
        public string Email { get => GetValue<string>(); set => SetValue(value); }
        public string MobileNumber { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class PtsSubscriberEntity : CommonEntityBase
    {
        [Key] public int PtsSubscriberId { get => GetValue<int>(); set => SetValue(value); }
        public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
        public string CompanyName { get => GetValue<string>(); set => SetValue(value); }
    }

    public partial class ReportEntity : CommonEntityBase
    {
        [Key] public int ReportId { get => GetValue<int>(); set => SetValue(value); }
        public int CustomerId { get => GetValue<int>(); set => SetValue(value); }
        public string Range { get => GetValue<string>(); set => SetValue(value); }
        public string Email { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// Held as a plain string; nothing in this class parses or checks the schedule.
        /// </summary>
        public string CronSchedule { get => GetValue<string>(); set => SetValue(value); }
        public bool Active { get => GetValue<bool>(); set => SetValue(value); }
    }
}
