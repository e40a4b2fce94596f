/*
 * Tests the shared services. Covers user-info and date storage, key login refused by a local
 * license server, the encoders, debounced file watching, cache lifetime, readable error texts,
 * theme colour conversion, add-in lookup, local login, ListenOnce, corporate login and event
 * logging. SettingsServiceTests use the one SettingsService instance and sit in the "ui"
 * collection, so they never run alongside the editor tests. Some tests set process environment
 * variables, which stay visible to later tests unless cleared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using Slider.Common.Models;
using Slider.Common.Services;
using Slider.Common.Services.Login;
using Slider.Common.Utils;
using SliderEventLog;
using Xunit;

namespace Tests
{
    [Collection("ui")]
    public class SettingsServiceTests
    {
        /// <summary>
        /// Shared by all tests here, so each test removes what it saved or only overwrites a value
        /// it reads back.
        /// </summary>
        private static readonly SettingsService Settings = SettingsService.Instance;

        [Fact]
        public void UserInfoIsSavedLoadedAndRemoved()
        {
            // Non-ASCII text must come back unchanged.
            Settings.SaveUserInfo("{\"user\":\"ана\"}");
            Assert.True(Settings.HasSavedUserInfo());
            Assert.Equal("{\"user\":\"ана\"}", Settings.LoadUserInfo());

            Settings.RemoveUserInfo();
            Assert.False(Settings.HasSavedUserInfo());
            // After removal, loading gives null rather than an empty string.
            Assert.Null(Settings.LoadUserInfo());
        }

        [Fact]
        public void UpdateDateRoundTrips()
        {
            var date = new DateTime(2026, 12, 31, 7, 5, 9);
            Settings.SaveUserInfoUpdateDate(date);
            Assert.Equal(date, Settings.LoadUserInfoUpdateDate());
        }

        [Fact]
        public void KeyLicenseEndDateRoundTripsAndMigratesToChartsCredentials()
        {
            var endDate = new DateTime(2027, 3, 4, 10, 20, 30);
            Settings.SaveKeyLicenseEndDate(endDate);
            Assert.Equal(endDate, Settings.LoadKeyLicenseEndDate());

            // With the Charts info removed, loading it builds a record from the saved user info
            // and the key end date. The user is kept, the license becomes enterprise instead of
            // basic, and valid_until is the key end date.
            Settings.SaveUserInfo("{\"user\":\"a@b.c\",\"license\":\"basic\"}", false);
            Settings.RemoveUserInfo(UserInfoType.Charts);
            var charts = JsonConvert.DeserializeObject<MinimalUserData>(Settings.LoadUserInfo(UserInfoType.Charts));
            Assert.Equal("a@b.c", charts.user);
            Assert.Equal("enterprise", charts.license);
            Assert.Equal(endDate, charts.valid_until);
            Settings.RemoveUserInfo(UserInfoType.Charts);
            Settings.RemoveUserInfo();
        }

        [Fact]
        public void KeyActivationIsRefusedByTheLicenceServerStandIn()
        {
            // Charts info is cleared and the end date read first, so the last asserts see only
            // what the refused login changed.
            Settings.RemoveUserInfo(UserInfoType.Charts);
            var endDate = Settings.LoadKeyLicenseEndDate();
            // Key login goes to the server started on the same port here; using stops the server
            // after the call. The variable stays set afterwards.
            Environment.SetEnvironmentVariable("ACTIVATION_URL", "http://127.0.0.1:18089");
            using (LicenseServer.Program.Start(18089))
            {
                var result = KeyLoginService.Instance.TryLogin("KEY-1234");

                Assert.False(result.Successfully);
                // Same Russian text that WebUtils gives for "No Valid Key" below.
                Assert.Equal("Ключ недействительный", result.Error);
            }
            // A refused key saves no Charts info and leaves the key end date as it was.
            Assert.False(Settings.HasSavedUserInfo(UserInfoType.Charts));
            Assert.Equal(endDate, Settings.LoadKeyLicenseEndDate());
        }
    }

    public class CommonTests
    {
        [Fact]
        public void EncodersRoundTrip()
        {
            // The same number must be passed to encrypt and decrypt; the encoded text differs from
            // the input.
            var encoded = Encoder.Instance.EncryptBase64(17, "04.03.2027 10:20:30");
            Assert.NotEqual("04.03.2027 10:20:30", encoded);
            Assert.Equal("04.03.2027 10:20:30", Encoder.Instance.DecryptBase64(17, encoded));

            var token = Encoder.Instance.CreateTokenAI(70, "user.name@mail", false);
            Assert.Equal("user.name@mail", Encoder.Instance.DecryptTokenAI(70, token));

            // Encrypt with the same second argument is its own inverse: applied twice it returns
            // the input, for Latin and Cyrillic text alike. Decrypt with the same number behaves
            // the same way.
            var password = Encryption.Cryptograph.Instance.Encrypt("secret", "a@b.c");
            Assert.Equal("secret", Encryption.Cryptograph.Instance.Encrypt(password, "a@b.c"));
            Assert.Equal("пароль", Encryption.Cryptograph.Instance.Encrypt(Encryption.Cryptograph.Instance.Encrypt("пароль", "a@b.c"), "a@b.c"));
            var hidden = Encryption.Cryptograph.Instance.Decrypt("id/04 March 2027", 15459);
            Assert.Equal("id/04 March 2027", Encryption.Cryptograph.Instance.Decrypt(hidden, 15459));
        }

        [Fact]
        public void MassFileWatcherReportsOwnersOfChangedFileOnceAfterDebounce()
        {
            // A fresh temp folder per run keeps other files from raising changes.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var watched = Path.Combine(dir, "data.xlsx");
            var other = Path.Combine(dir, "other.xlsx");
            var dropped = Path.Combine(dir, "dropped.xlsx");
            File.WriteAllText(watched, "1");
            File.WriteAllText(other, "1");
            File.WriteAllText(dropped, "1");
            using var watcher = new MassFileWatcher<string>();
            var reports = new System.Collections.Concurrent.ConcurrentQueue<string[]>();
            watcher.Changed += owners => reports.Enqueue(owners.OrderBy(x => x).ToArray());
            watcher.Track("chart1", watched);
            watcher.Track("chart2", watched);
            watcher.Track("chart3", other);
            // Tracking a file that does not exist raises no error.
            watcher.Track("missing", Path.Combine(dir, "none.xlsx"));
            watcher.Track("chart4", dropped);

            // Two writes to the watched file 500 ms apart, and one to the dropped file.
            File.AppendAllText(watched, "2");
            File.AppendAllText(dropped, "2");
            Thread.Sleep(500);
            File.AppendAllText(watched, "3");
            Thread.Sleep(3000);
            // Three seconds after the last write no report has come yet.
            Assert.Empty(reports);
            // Untracking before the report comes keeps chart4 out of it, though its file changed.
            watcher.Untrack("chart4", dropped);
            Thread.Sleep(4000);

            Assert.Single(reports);
            // The two writes merge into one report naming both owners of that file; chart3's file
            // was not touched. The handler sorts the owners, so order does not matter.
            Assert.Equal(new[] { "chart1", "chart2" }, reports.Single());
        }

        [Fact]
        public void CacheDropsValueAfterLifetime()
        {
            // After the 200 ms lifetime Value reads null, and setting it makes the value actual
            // again.
            var cache = new Cache<string>("value", TimeSpan.FromMilliseconds(200));
            Assert.Equal("value", cache.Value);
            Thread.Sleep(300);
            Assert.Null(cache.Value);
            cache.Value = "new";
            Assert.True(cache.HasActualValue());
        }

        [Fact]
        public void WebUtilsGivesReadableMessages()
        {
            Assert.Equal("Ключ недействительный", WebUtils.GetReadableErrorMessage("No Valid Key"));
            Assert.Equal("Время сессии истекло, попробуйте войти повторно.", WebUtils.GetReadableErrorMessage("no valid token"));
            // An unknown text such as timeout gets the generic request-error message.
            Assert.Equal("Ошибка запроса на сервер", WebUtils.GetReadableErrorMessage("timeout"));
        }

        [Fact]
        public void OfficeUtilsReadsThemeColours()
        {
            // Values are read low byte first: 0x010203 gives #030201 and 0x1020F0 gives #F02010.
            // The argument order maps to dk1, lt1, dk2, lt2, accent1, and to hlink and folHlink
            // last, twelve keys in all.
            var colors = OfficeUtils.GetColorsFromColorScheme(new ThemeColorScheme(0x010203, 0xFFFFFE, 0x7F3F1F, 0xEEEEEE, 0x1020F0, 1, 2, 3, 4, 5, 0xC05000, 0x7F1080));
            Assert.Equal(12, colors.Count);
            Assert.Equal("#030201", colors["dk1"]);
            Assert.Equal("#FEFFFF", colors["lt1"]);
            Assert.Equal("#1F3F7F", colors["dk2"]);
            Assert.Equal("#EEEEEE", colors["lt2"]);
            Assert.Equal("#F02010", colors["accent1"]);
            Assert.Equal("#0050C0", colors["hlink"]);
            Assert.Equal("#80107F", colors["folHlink"]);
        }

        [Fact]
        public void AddinUtilsFindsAddinByPrefixAndType()
        {
            var powerPoint = new object();
            // Only SliderAddInPowerPoint has both the product prefix and the PowerPoint type.
            // OtherPowerPoint lacks the prefix and SliderExcel is the other type, so the third
            // Object is returned; an empty collection gives null.
            var addins = new COMAddIns
            {
                new COMAddIn { ProgId = "OtherPowerPoint", Object = new object() },
                new COMAddIn { ProgId = "SliderExcel", Object = new object() },
                new COMAddIn { ProgId = "SliderAddInPowerPoint", Object = powerPoint },
            };
            Assert.Same(powerPoint, AddinUtils.GetAddinAutomationService(addins, AddinUtils.AddinType.PowerPoint));
            Assert.Null(AddinUtils.GetAddinAutomationService(new COMAddIns(), AddinUtils.AddinType.Excel));
        }

        [Fact]
        public void LocalLoginKnowsOnlyTheAccountsOfTheSetting()
        {
            // Without LOCAL_AUTH_DATA no account logs in; the value is JSON mapping names to
            // passwords and is cleared at the end.
            Assert.False(Slider.Common.AppSettings.Settings.Instance.Login_local("1", "1"));
            Environment.SetEnvironmentVariable("LOCAL_AUTH_DATA", "{\"anna\":\"pw\"}");
            Assert.True(Slider.Common.AppSettings.Settings.Instance.Login_local("anna", "pw"));
            Assert.False(Slider.Common.AppSettings.Settings.Instance.Login_local("anna", "1"));
            Environment.SetEnvironmentVariable("LOCAL_AUTH_DATA", null);
        }

        [Fact]
        public void ListenOnceRunsTheCallbackOnTheFirstCallOnly()
        {
            Action changed = null;
            var calls = 0;
            // The delegate is taken by ref; the callback runs on the first invocation and not on
            // the second.
            Slider.Common.Extensions.ActionExtensions.ListenOnce(ref changed, () => calls++);
            changed();
            changed();
            Assert.Equal(1, calls);
        }

        [Fact]
        public void CorporateLoginIsOffInThisBuild()
        {
            Assert.Null(Auth.Authorization.Instance.Login("user@corp", "password"));
        }

        [Fact]
        public void LoggerWritesToTheLocalEventLog()
        {
            var message = "test " + Guid.NewGuid();
            // The entry goes to the Application log as an Error from source Slider_AI, with the
            // third argument after a Russian label in the message.
            Logger.LogEvent(message, false, true, "broken");

            var entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Last(e => e.Message.Contains(message));
            Assert.Equal(EventLogEntryType.Error, entry.EntryType);
            Assert.Equal("Slider_AI", entry.Source);
            Assert.Contains("Ошибка: broken", entry.Message);
        }
    }
}
