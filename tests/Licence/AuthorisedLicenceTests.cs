/*
 * Checks how AuthorisedLicence turns feature strings into integer codes and how its two factories
 * build licences. The factories take product-license records or broker JSON. Each licence carries
 * the given TimeSpan, and its ExpiryTime must fall between before-plus-span and after-plus-span.
 * The before and after times are read around the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Milarex.AccountServices;
using Milarex.Vulcan;
using Xunit;

namespace Tests.Licence
{
    public class AuthorisedLicenceTests
    {
        [Fact]
        public void FeatureStrings_AreSplitOnSlashesIntoDistinctIntegerCodes()
        {
            // The codes are split on slashes. "abc", the empty piece between the slashes and
            // 99999999999 (above int.MaxValue 2147483647) are dropped, " 42" counts as 42, and the
            // repeated 100808 appears once.
            var featureStrings = new List<string> { "100789/100808/101414", "100808/abc/ 42 //99999999999" };

            var licence = new AuthorisedLicence(featureStrings);

            // The licence keeps the given list instance itself.
            Assert.Same(featureStrings, licence.FeatureStrings);
            Assert.Equal(new[] { 42, 100789, 100808, 101414 }, licence.Features.OrderBy(code => code));
        }

        [Fact]
        public void LicencesFromProductLicenses_CarryNameBaseFlagFeaturesAndTheGivenExpiry()
        {
            var products = new List<MilarexAccountProductLicenseInfo>
            {
                new MilarexAccountProductLicenseInfo
                {
                    DisplayName = "Vulcan",
                    IsBasePackage = true,
                    FeatureCodes = new HashSet<string> { "100789/100808", "740" },
                },
            };
            TimeSpan expiry = TimeSpan.FromMinutes(30);

            DateTime before = DateTime.Now;
            var licences = AuthorisedLicence.GetAuthorisedLicences(products, expiry);
            DateTime after = DateTime.Now;

            AuthorisedLicence licence = Assert.Single(licences);
            Assert.Equal("Vulcan", licence.EntitlementName);
            Assert.True(licence.IsBase);
            Assert.Equal(new[] { 740, 100789, 100808 }, licence.Features.OrderBy(code => code));
            Assert.Equal(expiry, licence.TimeToExpiration);
            Assert.InRange(licence.ExpiryTime, before + expiry, after + expiry);
        }

        [Fact]
        public void LicencesFromBrokerJson_KeepOnlyNamedRecordsWithAPlainBaseFlagAndFeatures()
        {
            // Only Vulcan and Python are expected: Extend's flag is the bare True rather than
            // true, and Aegis has no feature codes.
            string json =
                "[{\"displayName\":\"Vulcan\",\"isBasePackage\":true,\"featureCodes\":[\"100789/100808\",\"101414\"]}," +
                "{\"displayName\":\"Extend\",\"isBasePackage\":True,\"featureCodes\":[\"740\"]}," +
                "{\"displayName\":\"Aegis\",\"isBasePackage\":false,\"featureCodes\":[]}," +
                "{\"displayName\":\"Python\",\"isBasePackage\":false,\"featureCodes\":[\"740\"]}]";
            TimeSpan expiry = TimeSpan.FromMinutes(15);

            DateTime before = DateTime.Now;
            var licences = AuthorisedLicence.GetAuthorisedLicencesFromJson(json, expiry);
            DateTime after = DateTime.Now;

            Assert.Equal(new[] { "Vulcan", "Python" }, licences.Select(l => l.EntitlementName));
            Assert.Equal(new[] { true, false }, licences.Select(l => l.IsBase));
            Assert.Equal(new[] { 100789, 100808, 101414 }, licences[0].Features.OrderBy(code => code));
            // Python keeps its false base flag and its single code.
            Assert.Equal(new[] { 740 }, licences[1].Features);
            Assert.All(licences, l => Assert.InRange(l.ExpiryTime, before + expiry, after + expiry));
        }

        [Fact]
        public void LicencesFromMalformedBrokerJson_AreAnEmptyList()
        {
            // An empty array gives no licences, and text that is not JSON also gives an empty list
            // rather than an exception.
            Assert.Empty(AuthorisedLicence.GetAuthorisedLicencesFromJson("[]", TimeSpan.FromMinutes(15)));
            Assert.Empty(AuthorisedLicence.GetAuthorisedLicencesFromJson("not json", TimeSpan.FromMinutes(15)));
        }
    }
}
