/*
 * Checks what starting and disposing the plugin registers with the host: payment systems, the
 * cheque task processor and menu buttons. It also checks how config flags change that, and that a
 * PIN no user holds stops construction. The last test passes start: false and builds
 * SailPlayPlugin itself.
 */
using System;
using Plugin.SailPlay.App.Helpers;
using Resto.Front.Api.Exceptions;
using Xunit;

namespace Plugin.SailPlay.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_RegistersPaymentSystemsChequeProcessorAndButtons_AndStopRemovesThem()
        {
            using var fixture = new PluginFixture();

            // Sorted compares ordinally, so the lowercase sailplay keys come after YandexQuickPay.
            Assert.Equal(new[] { "YandexQuickPay", "sailplay discount", "sailplaypay" }, Sorted(fixture.Host.PaymentSystemKeys));
            Assert.Single(fixture.Host.ChequeTaskProcessors);
            Assert.Equal(new[] { CultureHelper.GetCultureString("string_sailplay_configuration"), CultureHelper.GetCultureString("string_sailplay_plugin_configuration") },
                fixture.Host.PluginsMenuButtons);
            Assert.Equal(new[] { CultureHelper.GetCultureString("string_loyalty_program") }, fixture.Host.OrderEditScreenButtons);

            // Disposing the plugin must remove the payment systems, the cheque processor and the
            // plugin menu buttons it added.
            fixture.Plugin.Dispose();

            Assert.Empty(fixture.Host.PaymentSystemKeys);
            Assert.Empty(fixture.Host.ChequeTaskProcessors);
            Assert.Empty(fixture.Host.PluginsMenuButtons);
        }

        [Fact]
        public void Start_FollowsConfigFlags()
        {
            using var fixture = new PluginFixture(f =>
            {
                f.Config.EnabledChequeProcessor = false;
                f.Config.EnabledMtsCashback = true;
            });

            Assert.Empty(fixture.Host.ChequeTaskProcessors);
            Assert.Contains(CultureHelper.GetCultureString("string_mts_cashback_configuration"), fixture.Host.PluginsMenuButtons);
            Assert.DoesNotContain(CultureHelper.GetCultureString("string_mts_pass_configuration"), fixture.Host.PluginsMenuButtons);
        }

        [Fact]
        public void Start_RefusedWhenNoUserHasTheConfiguredPin()
        {
            // The PIN is set to 0000 and the fixture does not start the plugin, so the constructor
            // below is the only start attempt.
            using var fixture = new PluginFixture(f => f.Config.PinCode = "0000", start: false);

            Assert.Throws<AuthenticationException>(() => new SailPlayPlugin());
            // After the refused start, no credentials are stored and no payment system is
            // registered.
            Assert.Null(PluginContext.Credentials);
            Assert.Empty(fixture.Host.PaymentSystemKeys);
        }

        /// <summary>
        /// Copies the read-only list before sorting, so the host's own list keeps its order.
        /// </summary>
        private static string[] Sorted(System.Collections.Generic.IReadOnlyList<string> items)
        {
            var array = new string[items.Count];
            for (var i = 0; i < array.Length; i++) array[i] = items[i];
            Array.Sort(array, StringComparer.Ordinal);
            return array;
        }
    }
}
