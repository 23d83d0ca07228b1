/*
 * Drives the plugin through a PluginFixture host to check shift opening and closing, the
 * background workers, remote terminal config and department sync with SailPlay. Each test holds
 * its fixture in a using block so it is disposed at the end. Most checks read the host log: they
 * take Log.Lines.Count as a mark before an action and inspect only the lines added after it.
 * PremiumClient keeps static collections that all tests share, so the MTS Premium test clears them
 * both before and after itself. Remote config tests go through PutRemoteConfigWhenStarted and
 * delete the stored terminal file in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Clients.Configuration.Clients;
using Clients.Configuration.Models;
using Clients.MtsPremium.Clients;
using Clients.MtsPremium.Models;
using Plugin.SailPlay.App.Helpers.Config;
using Plugin.SailPlay.App.Workers;
using Xunit;

namespace Plugin.SailPlay.Tests
{
    public class ShiftJobsTests
    {
        [Fact]
        public void CafeShiftOpening_LogsCredentialsAndPaymentTypes_AndAsksMtsPremiumForTheLocation()
        {
            // The PremiumClient collections are static, so entries left by another test would
            // change which token and location are known; they are cleared here and again in
            // finally.
            ResetMtsPremium();
            // This token and location match the ones the MTS config below names, so the location
            // lookup at shift opening can succeed, which the 'OK' line checks.
            PremiumClient.Tokens.Add("mts-token");
            PremiumClient.Locations["loc-7"] = new LocationData { Address = "1 Main Street" };
            try
            {
                // The setup delegate turns MTS Premium on and writes its config file with the
                // registered token and location loc-7.
                using var fixture = new PluginFixture(f =>
                {
                    f.Config.EnabledMtsPremium = true;
                    f.WriteConfig(MtsConfigLoader.FileName, new MtsConfig { Server = "https://mts.example", AuthorizationToken = "mts-token", LocationId = "loc-7" });
                });
                // Only lines logged after this count are inspected, so startup logging cannot
                // satisfy the assertions.
                var mark = fixture.Host.Log.Lines.Count;

                fixture.Host.OpenCafeSession();

                var lines = fixture.Host.Log.Lines.Skip(mark).ToList();
                Assert.Contains(lines, l => l.Contains("Cafe Session Opening."));
                Assert.Contains(lines, l => l.Contains("Managed to get plugin account by pincode."));
                Assert.Contains(lines, l => l.Contains("Managed to get the SailPlay bonus payment type."));
                Assert.Contains(lines, l => l.Contains("I managed to get the SailPlay discount payment type."));
                // A single log line must list the payment types, and it must name both Yandex Pay
                // and SailPlayDiscount.
                Assert.Contains(lines, l => l.Contains("Payment types:") && l.Contains("Yandex Pay") && l.Contains("SailPlayDiscount"));
                Assert.Contains(lines, l => l.Contains("MTS Premium location") && l.Contains("loc-7") && l.Contains("OK"));
                // No 'Failed to get' line may appear, so every lookup made at opening must have
                // succeeded.
                Assert.DoesNotContain(lines, l => l.Contains("Failed to get"));
            }
            finally
            {
                ResetMtsPremium();
            }
        }

        [Fact]
        public void CleaningReminder_StartsWithTheCafeShiftAndStopsWithIt()
        {
            using var fixture = new PluginFixture();

            // Closing the cafe session must stop the cleaning worker; the reopening below is then
            // checked to start it again.
            fixture.Host.CloseCafeSession();

            Assert.True(fixture.Logged("Worker \"CleaningNotificationWorker\" stopped"));
            Assert.True(fixture.Logged("Cleaning notifications stopped."));
            // Taking the mark after the close keeps any earlier 'started' lines out of the check
            // on the reopening.
            var mark = fixture.Host.Log.Lines.Count;

            fixture.Host.OpenCafeSession();

            var lines = fixture.Host.Log.Lines.Skip(mark).ToList();
            Assert.Contains(lines, l => l.Contains("Worker \"CleaningNotificationWorker\" started"));
            Assert.Contains(lines, l => l.Contains("Cleaning notifications started."));
        }

        [Fact]
        public void PersonalShift_OpeningAndClosing_TagTheEmployeeInSailPlay()
        {
            using var fixture = new PluginFixture();
            // The cashier is registered in SailPlay by its code, and the returned user object
            // shows the tags as the shift events add them.
            var employee = fixture.SailPlay.AddUser(fixture.Cashier.Code);

            fixture.Host.OpenPersonalSession(fixture.Cashier);

            // Opening adds exactly one tag, the opening tag, recorded as added by the Cashier
            // user.
            var tag = Assert.Single(employee.Tags);
            Assert.Equal("Employee открыл смену", tag.Name);
            Assert.Equal("Cashier", tag.AddedBy);

            fixture.Host.ClosePersonalSession(fixture.Cashier);

            // Closing appends the closing tag after the opening one, so the list holds both in
            // that order.
            Assert.Equal(new[] { "Employee открыл смену", "Employee закрыл смену" }, employee.Tags.Select(t => t.Name).ToArray());
        }

        [Fact]
        public void PersonalShift_FiresOpeningOnlyOnChange_AndClosingOnlyForAnOpenSession()
        {
            using var fixture = new PluginFixture();
            var admin = fixture.SailPlay.AddUser(fixture.Admin.Code);
            // The waiter is created in the host with code 2222 and registered in SailPlay. The
            // cashier is not registered here, so the cashier is checked through the log only.
            var waiter = fixture.Host.AddUser("Waiter", "2222", "79990000003");
            fixture.SailPlay.AddUser(waiter.Code);

            // Sequence: the cashier's second opening must not log again; closing for the admin,
            // who never opened, must log and tag nothing; the waiter's opening counts once; and
            // the cashier's closing counts once.
            fixture.Host.OpenPersonalSession(fixture.Cashier);
            fixture.Host.OpenPersonalSession(fixture.Cashier);
            fixture.Host.ClosePersonalSession(fixture.Admin);
            fixture.Host.OpenPersonalSession(waiter);
            fixture.Host.ClosePersonalSession(fixture.Cashier);

            // Count matches lines that hold both the user name and the phrase, so other users'
            // lines do not add to the cashier's count.
            Assert.Equal(1, Count(fixture, "Cashier", "открыл смену"));
            Assert.Equal(1, Count(fixture, "Cashier", "закрыл смену"));
            Assert.Equal(0, Count(fixture, "Admin", "закрыл смену"));
            Assert.Empty(admin.Tags);
            Assert.Equal(1, Count(fixture, "Waiter", "открыл смену"));
            Assert.Equal("Employee открыл смену", Assert.Single(fixture.SailPlay.User(waiter.Code).Tags).Name);
        }

        [Fact]
        public void InternetWatchdog_StartsWithThePlugin_AndWithoutInternetLogsInsteadOfThrowing()
        {
            using var fixture = new PluginFixture();
            // Startup must have logged the watchdog as started with its ten-minute interval.
            Assert.True(fixture.Logged("Worker \"InternetConnectionCheckWorker\" started, interval 00:10:00"));
            // A second worker is stopped at once, and its Elapsed handler is then called directly
            // to run one check.
            using var worker = new InternetConnectionCheckWorker();
            worker.Stop();
            var mark = fixture.Host.Log.Lines.Count;

            // Elapsed must not let an exception escape; the failure has to show up in the lines
            // read below instead.
            Assert.Null(Record.Exception(() => worker.Elapsed()));

            var lines = fixture.Host.Log.Lines.Skip(mark).ToList();
            Assert.DoesNotContain(lines, l => l.Contains("The Internet was not available"));
            // Mono's Ping throws a SocketException (not a PingException) for a host it can't resolve: Elapsed logs it.
            Assert.Contains(lines, l => l.StartsWith("ERROR") && l.Contains("www.google.com"));
        }

        [Fact]
        public void RemoteConfig_WritesTheTerminalConfigIntoTheConfigFiles_AndTheLoadersReadIt()
        {
            using var fixture = new PluginFixture();
            // The returned path is the stored terminal JSON file, which finally deletes so it does
            // not stay behind for later tests.
            var file = PutRemoteConfigWhenStarted(fixture, RemoteConfig());
            try
            {

                // Fresh loaders read back what the remote config wrote; each section lands in the
                // file of its own loader.
                var sailPlay = new SailPlayConfigLoader().Load(false);
                Assert.Equal(new[] { "1111", "http://localhost/sailplay-remote", "200", "remote-key" },
                    new[] { sailPlay.PinCode, sailPlay.Server, sailPlay.StoreDepartmentId, sailPlay.StoreDepartmentKey });
                var cashback = new MtsCashbackConfigLoader().Load(false);
                Assert.Equal(("https://cashback.example", "cashback-token"), (cashback.Server, cashback.AuthorizationToken));
                var premium = new MtsConfigLoader().Load(false);
                Assert.Equal("loc-remote", premium.LocationId);
                var yandexPay = new YQuickPayConfigLoader().Load(false);
                Assert.Equal(("branch-remote", "remote"), (yandexPay.BranchId, yandexPay.OrderPrefix));
                // The plugin file combines sections. Country and the two flags come from Plugin,
                // the server and department from Sailplay, the MTS flags from each MTS section's
                // Enabled value, and the branch from Yandex Pay.
                var plugin = new PluginConfigLoader().Load(false);
                Assert.Equal("kk-KZ", plugin.Country);
                Assert.Equal("http://localhost/sailplay-remote", plugin.SailPlayServer);
                Assert.Equal("200", plugin.StoreDepartmentId);
                Assert.False(plugin.EnabledChequeProcessor);
                Assert.True(plugin.EnabledBonusWriteOff);
                Assert.True(plugin.EnabledMtsPremium);
                Assert.False(plugin.EnabledMtsCashback);
                Assert.Equal("branch-remote", plugin.YPayConfiguration.BranchId);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("Sailplay", 0)]
        [InlineData("Plugin", 3)]
        public void RemoteConfig_StopsAtTheFirstMissingSection(string missing, int sectionsWritten)
        {
            // Reflection sets the named section to null, so one test covers whichever section the
            // InlineData names.
            var config = RemoteConfig();
            typeof(TerminalConfig).GetProperty(missing).SetValue(config, null);
            using var fixture = new PluginFixture();
            var file = PutRemoteConfigWhenStarted(fixture, config);
            try
            {
                // The failure message names the missing section.
                Assert.True(fixture.Logged($"Failed to get remote '{missing}' configuration."));

                // Each file is paired with a marker value that only the remote config holds, so
                // finding the marker means that section was written.
                var files = new[]
                {
                    (SailPlayConfigLoader.FileName, "sailplay-remote"), (MtsCashbackConfigLoader.FileName, "cashback-token"),
                    (MtsConfigLoader.FileName, "loc-remote"), (YQuickPayConfigLoader.FileName, "branch-remote"), (PluginConfigLoader.FileName, "kk-KZ")
                };
                // written[i] is true when file i exists and contains its marker.
                var written = files.Select(f => Path.Combine(fixture.Configs, f.Item1))
                    .Select((path, i) => File.Exists(path) && File.ReadAllText(path).Contains(files[i].Item2)).ToArray();
                // Worked cases: for 'Sailplay' with 0, every entry is expected false. For 'Plugin'
                // with 3, Math.Min(i,3) gives 0,1,2,3,3, so only the first three files are
                // expected; the Yandex Pay and plugin files share the last expectation.
                Assert.Equal(files.Select((_, i) => Math.Min(i, 3) < sectionsWritten).ToArray(), written);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        // The two tags there before are not this department's: it gets its own.
        public void DepartmentSync_CreatesMissingAttributesCategoriesAndTags_AndLeavesExistingOnes()
        {
            // The category names depend on the terminal id, which is first read inside the setup
            // delegate, so they are captured there and reused for the expectations.
            string terminalName = null, version = null;
            using var fixture = new PluginFixture(f =>
            {
                var id = f.Host.Terminal.Id;
                terminalName = "Наименование терминала - " + id;
                version = "Версия фронта терминала - " + id;
                // Pre-existing state for the sync: one purchase attribute, plus two categories
                // that each hold one tag.
                f.SailPlay.PurchaseAttributes.Add("payment_bin");
                f.SailPlay.AddTag(f.SailPlay.AddTagCategory(terminalName).Id, "Terminal");
                f.SailPlay.AddTag(f.SailPlay.AddTagCategory(version).Id, "0.9");
            });
            var department = fixture.SailPlay.Departments.Single();
            // The sync finishes asynchronously, so the test waits until the department is linked
            // to six tags, one for each category.
            PluginFixture.WaitUntil(() => department.TagIds.Count == 6);

            // Ordinal sort puts uppercase 'R' before lowercase letters, which gives a fixed order.
            // The pre-existing payment_bin stays and the other three are added.
            Assert.Equal(new[] { "Ready_to_YA.PAY", "employee_with_openshift", "payment_bin", "payment_type" },
                fixture.SailPlay.PurchaseAttributes.OrderBy(a => a, StringComparer.Ordinal).ToArray());
            var id = fixture.Host.Terminal.Id;
            // Categories that already existed keep their old tag and gain a new one with the
            // current value, so they list two tags. The other categories are created with one tag
            // each, which makes 8 tags over 6 categories.
            var expected = new Dictionary<string, string[]>
            {
                [terminalName] = new[] { "Terminal", "Terminal" },
                [version] = new[] { "0.9", fixture.Host.ApplicationVersion },
                ["Адрес терминала - " + id] = new[] { "1 Main Street" },
                ["Наименование ресторана для терминала - " + id] = new[] { "Restaurant" },
                ["ID группы терминала - " + id] = new[] { fixture.Host.TerminalsGroup.Id.ToString() },
                ["Наименование группы терминала - " + id] = new[] { "Terminals group" }
            };
            Assert.Equal(expected.OrderBy(e => e.Key).Select(e => e.Key + ": " + string.Join(", ", e.Value)),
                fixture.SailPlay.Categories.OrderBy(c => c.Name).Select(c => c.Name + ": " + string.Join(", ", c.Tags.Select(t => t.Name))));
            // The department is linked to the newly created Terminal tag, not to the pre-existing
            // one at index 0.
            Assert.DoesNotContain(fixture.SailPlay.Categories.Single(c => c.Name == terminalName).Tags[0].Id, department.TagIds);

            // One more tick, run by hand on a stopped worker, must add nothing: the counts stay at
            // 4 attributes, 6 categories, 8 tags and 6 department tags.
            using var worker = new CheckDepartmentAttributeWorker();
            worker.Stop();
            worker.Elapsed();

            Assert.Equal(4, fixture.SailPlay.PurchaseAttributes.Count);
            Assert.Equal(6, fixture.SailPlay.Categories.Count);
            Assert.Equal(8, fixture.SailPlay.Categories.Sum(c => c.Tags.Count));
            Assert.Equal(6, department.TagIds.Count);
        }

        /// <summary>
        /// Counts the log lines that hold both strings; with the default empty second string, only
        /// the first one matters.
        /// </summary>
        private static int Count(PluginFixture fixture, string text, string more = "")
            => fixture.Host.Log.Lines.Count(l => l.Contains(text) && l.Contains(more));

        /// <summary>
        /// Every section is filled with recognisable values, so the tests can tell which config
        /// file each one reached.
        /// </summary>
        private static TerminalConfig RemoteConfig() => new TerminalConfig
        {
            Sailplay = new SailplaySettings { PinCode = "1111", Server = "http://localhost/sailplay-remote", StoreDepartmentId = "200", StoreDepartmentKey = "remote-key" },
            MtsCashback = new MtsCashbackSettings { Enabled = false, Server = "https://cashback.example", AuthorizationToken = "cashback-token" },
            MtsPremium = new MtsPremiumSettings { Enabled = true, LocationId = "loc-remote" },
            Plugin = new PluginSettings { Country = "kk-KZ", EnabledBonusWriteOff = true, EnabledChequeProcessor = false },
            YandexQuickPay = new YandexQuickPaySettings { BranchId = "branch-remote", OrderPrefix = "remote" }
        };

        // The workers' first ticks read the config files at start: the remote config is saved once they are loaded, as the worker's next tick does.
        private static string PutRemoteConfigWhenStarted(PluginFixture fixture, TerminalConfig config)
        {
            PluginFixture.WaitUntil(() => fixture.Logged($"Config \"{SailPlayConfigLoader.FileName}\" saved to cache"));
            // The kernel's terminal client is cast to TerminalClient to store the terminal. Its
            // JSON file path is built from Directory and the terminal id.
            var client = (TerminalClient)PluginContext.Kernel.Get<ITerminalClient>();
            client.Put(fixture.Host.Terminal.Id, new Terminal { Config = config });
            // Pulls the stored terminal config and writes its sections into the config files, so
            // the tests can read them straight after this call.
            PluginContext.RemoteConfigService.GetAndSaveRemoteConfigs();
            return Path.Combine(client.Directory, fixture.Host.Terminal.Id + ".json");
        }

        private static void ResetMtsPremium()
        {
            PremiumClient.Tokens.Clear();
            PremiumClient.Locations.Clear();
            PremiumClient.HistoryItems.Clear();
        }
    }
}
