/*
 * Covers the plug-in's standalone helpers. The settings test uses start: false so that no plug-in
 * reads the config first, then deletes the host's config file to see the defaults written. The
 * validator tests need no host at all. The promo code and SMS tests need a started host, because
 * those helpers talk to the SailPlay file and report through the front.
 */
using System.IO;
using System.Linq;
using Resto.Front.Api.Host;
using SailPlayPlugin.App;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Validators;
using Xunit;

namespace SailPlayPlugin.Tests
{
    /// <summary> The plug-in's settings, validators, promo code check and SMS code. </summary>
    public class HelpersTests
    {
        [Fact]
        public void SettingsDefaultsAreWrittenWhenAbsentAndReadBackWhenPresent()
        {
            // With start: false the plug-in is not created, so the Load below is the first read of
            // the config.
            using (var host = new PluginHost(start: false))
            {
                var path = Path.Combine(host.Folder, PluginConfigHelper.ConfigFileName);
                // Deleting the file guarantees that Load finds none and has to write the defaults.
                File.Delete(path);

                var defaults = PluginConfigHelper.Load();
                Assert.True(File.Exists(path));
                Assert.True(defaults.EnabledChequeProcessor);

                // A config with non-default values is written as XML and loaded back, checking
                // that all three fields survive the round trip.
                File.WriteAllText(path, new PluginConfig { EnabledChequeProcessor = false, SailPlayServer = "sailplay.json", StoreDepartmentId = 42 }.ToXml());
                var read = PluginConfigHelper.Load();
                Assert.Equal((false, "sailplay.json", 42), (read.EnabledChequeProcessor, read.SailPlayServer, read.StoreDepartmentId));
            }
        }

        [Fact]
        public void PhoneValidatorTakesElevenDigitsStartingWithSeven()
        {
            var validator = new PhoneValidator();
            Assert.True(validator.Validate("79991234567").IsValid);
            Assert.True(validator.Validate("+79991234567").IsValid);
            // Eleven digits starting with 7 pass, with or without a leading plus. Null, empty, a
            // leading 8, ten or twelve digits and any letter all fail.
            Assert.All(new[] { null, "", "89991234567", "7999123456", "799912345678", "7999123456a" }, phone => Assert.False(validator.Validate(phone).IsValid));
        }

        [Fact]
        public void CardNumberValidatorTakesUpToTenDigits()
        {
            var validator = new CardNumberValidator();
            Assert.True(validator.Validate("1").IsValid);
            Assert.True(validator.Validate("1234567890").IsValid);
            // Anything from one to ten digits passes; eleven digits, empty, null or a letter fail.
            Assert.All(new[] { null, "", "12345678901", "12a" }, card => Assert.False(validator.Validate(card).IsValid));
        }

        [Fact]
        public void PromocodeCheckRefusesAnUnknownCodeAndSaysWhy()
        {
            using (var host = new PluginHost())
            {
                Assert.True(PromocodeHelper.CheckPromocode("SALE10", PluginHost.Phone));
                Assert.Empty(host.Front.Messages);

                Assert.False(PromocodeHelper.CheckPromocode("NOPE", PluginHost.Phone));
                // Only the refused code leaves a message, and that message is prefixed "Error: "
                // and carries the service's reason.
                Assert.Single(host.Front.Messages, message => message.StartsWith("Error: ") && message.Contains("Promo code not found"));
            }
        }

        [Fact]
        public void SmsCodeMatchesOnlyTheCodeSentAndCountsTheResendDelay()
        {
            using (var host = new PluginHost())
            {
                var seconds = new System.Collections.Concurrent.ConcurrentQueue<int>();
                // The helper reports the remaining resend delay through this callback. A
                // concurrent queue is used because the ticks are read from the test thread while
                // the helper produces them.
                using (var sms = new SailPlaySmsHelper(seconds.Enqueue))
                {
                    // Before any code has been sent, not even an empty string matches.
                    Assert.False(sms.SmsCodeCheck(""));

                    var code = sms.SendAndGetSmsCode(PluginHost.Phone);

                    var sent = host.SailPlay.Sms.Single();
                    Assert.Equal(PluginHost.Phone, sent.Phone);
                    Assert.Contains(code, sent.Text);
                    Assert.True(sms.SmsCodeCheck(code));
                    // The wrong code is the sent one plus one, wrapped at 10000 and padded to four
                    // digits, so "0427" becomes "0428" and "9999" becomes "0000". A different code
                    // of the same form must fail.
                    Assert.False(sms.SmsCodeCheck(((int.Parse(code) + 1) % 10000).ToString("D4")));
                    Assert.True(PluginHost.Becomes(() => seconds.Count >= 2));
                    // The first two ticks are 60 and then 59, so the countdown starts at 60 and
                    // drops by one each tick.
                    Assert.Equal(new[] { 60, 59 }, seconds.Take(2));
                }
            }
        }
    }
}
