/*
 * Tests FluentValidation validators for data-layer entities and a license model, mostly by
 * checking which property names fail instead of message text. Most tests build one passing and one
 * failing instance per validator and pass them to Check. One test saves a SIM card through the
 * data layer before validating, because the service validator checks against stored data. Other
 * tests read field names out of localized messages, or validate a single property through a
 * returned delegate.
 */
using CloudDAL.Adapter54.EntityClasses;
using FluentValidation;
using Lantelin.Cloud.Core.Class;
using Lantelin.Cloud.Lib.MsSql;
using Lantelin.Cloud.Lib.MsSql.Defaults;
using Lantelin.Cloud.Lib.MsSql.Validation;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests;

public class ValidationTests
{
    /// <summary>
    /// A 251-character string, used wherever a failing entity needs a text value longer than the
    /// validators accept.
    /// </summary>
    static readonly string Long = new('x', 251);

    /// <summary>The valid entity passes; the invalid one fails on exactly the named properties.</summary>
    static async Task Check<T>(AbstractValidator<T> validator, T valid, T invalid, params string[] failing)
    {
        var passed = await validator.ValidateAsync(valid);
        // The joined errors become the assertion message, so a valid case that fails shows which
        // rules fired.
        Assert.True(passed.IsValid, string.Join(", ", passed.Errors));
        var failed = await validator.ValidateAsync(invalid);
        // Distinct is needed because one property can break several rules and is still listed
        // once. Both sides are sorted, so rule order does not matter. With no names given, the
        // invalid instance must also pass.
        Assert.Equal(failing.Order(), failed.Errors.Select(e => e.PropertyName).Distinct().Order());
    }

    static CustomerEntity Customer()
    {
        var customer = new CustomerEntity { Name = "Acme", DomainName = "acme.example", OrgNr = "556677-8899" };
        // Default() fills the remaining fields. Check at 57 uses this result as the valid
        // customer, so it must pass as built.
        customer.Default();
        return customer;
    }

    [Fact]
    public async Task EntityValidatorsNameEachFailingRule()
    {
        // PostalCode "123" fails its rule. Address1 and AddressType, left unset, fail as required
        // fields.
        await Check(new AddressEntityValidator(), new AddressEntity { PostalCode = "12345", Address1 = "Street 1", AddressType = 1 },
            new AddressEntity { PostalCode = "123", Address2 = Long, City = Long, Country = Long },
            "PostalCode", "Address1", "Address2", "City", "Country", "AddressType");
        await Check(new AddressbookEntityValidator(), new AddressbookEntity { Name = "Ann", Email = "ann@acme.example", CustomerId = 1, AddressbookGroupId = 1 },
            new AddressbookEntity { Email = "ann", MobileNumber = Long, OfficeNumber = Long },
            "Email", "MobileNumber", "OfficeNumber", "Name", "CustomerId", "AddressbookGroupId");
        await Check(new AddressbookGroupEntityValidator(), new AddressbookGroupEntity { Name = "Sales", CustomerId = 1 },
            new AddressbookGroupEntity { Name = Long }, "Name", "CustomerId");
        await Check(new BillingPrielistEntityValidator(), new BillingPricelistEntity { Name = "Standard" }, new BillingPricelistEntity(), "Name");
        await Check(new BillingRpsCountryPriceEntityValidator(), new BillingRpsCountryPriceEntity { Country = "SE", PriceType = 1, StartDate = DateTime.Today },
            new BillingRpsCountryPriceEntity { DestinationRegion = Long }, "Country", "PriceType", "DestinationRegion", "StartDate");
        await Check(new BillingRpsZonesPriceEntityValidator(), new BillingRpsZonesPriceEntity { Region = "EU", PriceType = 1, StartDate = DateTime.Today, Value = 1.5m },
            new BillingRpsZonesPriceEntity { DestinationRegion = Long }, "Region", "PriceType", "DestinationRegion", "StartDate", "Value");
        // The customer starts valid and has each field broken one way: empty strings, over-long
        // strings, a null language, a zero timeout and a malformed OrgNr.
        var customer = Customer();
        customer.OrgNr = "55-1";
        customer.Name = customer.DomainName = customer.DefaultSipTrunk = "";
        customer.Description = customer.ButiksNummer = customer.MainNumber = customer.RiksNummer = customer.ContactPersonName = customer.ContactPersonNumber = Long;
        customer.DefaultLanguage = null;
        customer.DefaultNoanswerTimeout = 0;
        await Check(new CustomerEntityValidator(), Customer(), customer, "DomainName", "Name", "Description", "ButiksNummer", "MainNumber", "RiksNummer",
            "DefaultLanguage", "DefaultSipTrunk", "DefaultNoanswerTimeout", "OrgNr", "ContactPersonName", "ContactPersonNumber");
        await Check(new CustomerLicenseEntityValidator(), new CustomerLicenseEntity { BindFromDate = DateTime.Today }, new CustomerLicenseEntity(), "BindFromDate");
        await Check(new FaxUserEntityValidator(), new FaxUserEntity { Email = "fax@acme.example" }, new FaxUserEntity { MobileNumber = Long }, "Email", "MobileNumber");
        await Check(new PtsSubscriberEntityValidator(), new PtsSubscriberEntity { CustomerId = 1, CompanyName = "Acme" },
            new PtsSubscriberEntity { CompanyName = Long }, "CustomerId", "CompanyName");
        // No names are listed, so a default ServerEntity must raise no errors at all.
        await Check(new CommonEntityValidator(), new ServerEntity(), new ServerEntity());
    }

    [Fact]
    public async Task ConditionalRulesApplyOnlyWhenTheirConditionHolds()
    {
        // Each pair sits on the edge of a limit: credit time 10 passes and 31 fails, limit 100
        // passes and 99 fails, warning 10000 passes and 10001 fails. Email is only demanded once
        // BillingType is set.
        await Check(new BillingInfoEntityValidator(), new BillingInfoEntity { BillingCreditTime = 10, CreditLimit = 100, CreditWarning = 10000 },
            new BillingInfoEntity { BillingCreditTime = 31, CreditLimit = 99, CreditWarning = 10001, BillingType = 1 },
            "BillingCreditTime", "CreditLimit", "CreditWarning", "Email");
        // The valid entity omits Code yet passes, while the empty one fails on Code. So Code's
        // rule depends on fields the valid instance sets.
        await Check(new BillingPriceListDestinationEntityValidator(), new BillingPriceListDestinationEntity { DestinationGroup = "Nordic", BillingPriceListId = 1, ValidFrom = DateTime.Today },
            new BillingPriceListDestinationEntity(), "Code", "DestinationGroup", "BillingPriceListId", "ValidFrom");
        // Range is always required. Setting Active adds requirements for Email and CronSchedule.
        await Check(new ReportEntityValidator(), new ReportEntity { Range = "month" }, new ReportEntity { Active = true }, "Range", "Email", "CronSchedule");
        // An empty Email passes but "ann" fails the format check. VmPassword "1" passes while
        // VmEnabled is false, and "123" fails once it is true.
        await Check(new UserEntityValidator(), new UserEntity { Extension = "100", Lastname = "Berg", Email = "", VmPassword = "1" },
            new UserEntity { Email = "ann", MobileNumber = Long, VmEnabled = true, VmPassword = "123" },
            "Extension", "Firstname", "Lastname", "Email", "MobileNumber", "VmPassword");
        // A report that is active, scheduled and ranged but has no email must give exactly one
        // error. Single() throws otherwise, and the message text is compared exactly.
        Assert.Equal("E-post måste anges with schemalagd rapport", (await new ReportEntityValidator().ValidateAsync(new ReportEntity { Range = "day", Active = true, CronSchedule = "* * * * *" })).Errors.Single().ErrorMessage);
    }

    [Fact]
    public async Task ServiceValidatorAcceptsOnlyTheIccAndImsiOfAStoredSimCard()
    {
        // Backend.Services is read and discarded, so only the effect of accessing it matters
        // before the save.
        _ = Backend.Services;
        await UnitiModule.Save(new SimCardEntity { Iccid = "8946000000000000001", Imsi = "240010000000001" });

        // The stored ICC and IMSI pass. An unknown ICC with no IMSI fails on both properties.
        await Check(new ServiceEntityValidator(), new ServiceEntity { Icc = "8946000000000000001", Imsi = "240010000000001" },
            new ServiceEntity { Icc = "8946000000000000002" }, "Icc", "Imsi");
    }

    [Fact]
    public async Task LicenseValidatorNamesItsFieldsThroughTheLocalizer()
    {
        // The localizer reads License's resources through a resource-manager factory with default
        // options.
        var localizer = new StringLocalizer<License>(new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions()), NullLoggerFactory.Instance));

        var result = await new LicenseValidator(localizer).ValidateAsync(new License());

        // Each message quotes its field name in single quotes, and Split takes the text between
        // the first pair. For example, "'Namn' ..." gives "Namn".
        Assert.Equal(["Namn", "Produkt", "Startdatum"], result.Errors.Select(e => e.ErrorMessage.Split('\'')[1]).Order());
        Assert.True(new LicenseValidator(localizer).Validate(new License { LicenseType = "PBX", Name = "Acme", StartDate = DateTime.Today }).IsValid);
    }

    [Fact]
    public async Task ValidateValueChecksOnePropertyAndNothingWhenReadOnly()
    {
        var customer = Customer();
        customer.Name = "";
        customer.OrgNr = "";

        // ValidateValue() returns a delegate taking an entity and a property name. OrgNr is empty
        // too, yet only Name's error comes back.
        var errors = await new CustomerEntityValidator().ValidateValue()(customer, "Name");

        Assert.StartsWith("'Namn'", Assert.Single(errors));
        // With ReadOnly set, the same broken Name yields no errors.
        Assert.Empty(await new CustomerEntityValidator().ValidateValue(ReadOnly: true)(customer, "Name"));
    }
}
