/*
 * Builds a sample customer for the round-trip tests, with every kind of member filled, so that a
 * serializer that drops or changes any one of them fails the equivalence checks. The account
 * number can be passed in, and each call gets a new Guid.
 */
using System;
using System.Collections.Generic;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;

namespace MasterDataComponents.Tests
{
    internal static class CoreSamples
    {
        /// <summary>
        /// A customer's core data with every kind of member set: remarks, tags, "O" dates, shoe size codes, links and an image.
        /// </summary>
        public static HumanPatientDataCore CreateCustomer(string accountNumber = "AN-2026-12-11-000")
        {
            var remark = new RemarkItem("#1", "First visit" + Environment.NewLine + "Flat feet") { IsMarker = true, SymbolText = "!" };
            // Setting the change time 12345 ticks after the creation time keeps the two dates
            // different below a second, so a round trip has to keep full tick precision and cannot
            // mix up the two fields.
            remark.LastChangedDateTime = remark.CreationDateTime.AddTicks(12345);
            return new HumanPatientDataCore
            {
                AccountNumber = accountNumber,
                Version = 4.0,
                Guid = Guid.NewGuid(),
                FormOfAddress = 2,
                Title = 1,
                GivenName = "Erika",
                FamilyName = "Mustermann",
                Birthday = new DateTime(1964, 8, 12, 0, 0, 0, DateTimeKind.Utc).ToString("O"),
                Street = "Heidestraße",
                HouseNumber = "17",
                PostalCode = "51147",
                City = "Köln",
                Country = "Deutschland",
                CountryIndex = 3,
                EmailAddress = "erika@example.com",
                Height = 172,
                Weight = 61.5,
                ShoeSizeCodes = new ShoeSizeCodes("EU 39; UK 6"),
                ShoeSize = "EU 39; UK 6",
                RemarkList = new List<RemarkItemCore> { new RemarkItemCore(remark) },
                TagList = new List<string> { "Diabetes", "Runner" },
                DateOfExpireInsuranceCard = new DateTime(2027, 12, 31, 0, 0, 0, DateTimeKind.Utc).ToString("O"),
                InsuredClassification = 1,
                CareLevel = 2,
                Gender = (int)EGenderType.Female,
                Links = new CoreDataLinks { Image = "MasterDataImage.png" },
                PersonalImage = new ImageDataCore { Base64Image = "iVBORw0KGgo=" },
            };
        }
    }
}
