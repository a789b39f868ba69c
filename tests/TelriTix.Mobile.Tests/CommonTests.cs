/*
 * checks the Common services against JSON files in the sandbox. xUnit builds a new instance for
 * each test, so the constructor rewrites ContentElement.json, Categories.json, Countries.json and
 * Personae.json every time, and a test that needs other content overwrites one of them. The
 * fixture elements differ by date window, country, persona and popularity, so each expected list
 * traces which filter removed which element. The services are created directly, and their results
 * are read without awaiting, except the category lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using TelriTix.Mobile.Common;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Repositories.Interfaces;
using TelriTix.Mobile.Common.Services.Impl;
using TelriTix.Mobile.Common.Services.Interfaces;
using Toolbox.Platform;
using Toolbox.Portable.Services;
using Xunit;
using ToolboxLib = Toolbox.Portable.Infrastructure.ServiceContainer;

namespace TelriTix.Mobile.Tests
{
    public class CommonTests : Sandbox
    {
        /// <summary>
        /// date windows relative to today: Live covers the whole test period, Expired ends today,
        /// Today starts today and Future starts tomorrow; the expected results treat an element
        /// ending today as gone and one starting today as live.
        /// </summary>
        private static readonly string Live    = "\"StartDate\": \"2000-01-01\", \"EndDate\": \"2099-12-31\"";
        private static readonly string Expired = "\"StartDate\": \"2000-01-01\", \"EndDate\": \"" + DateTime.Today.ToString("yyyy-MM-dd") + "\"";
        private static readonly string Today   = "\"StartDate\": \"" + DateTime.Today.ToString("yyyy-MM-dd") + "\", \"EndDate\": \"2099-12-31\"";
        private static readonly string Future  = "\"StartDate\": \"" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + "\", \"EndDate\": \"2099-12-31\"";

        /// <summary>
        /// builds one element's JSON object; countries and personae are pasted in as already-quoted
        /// list items, and IsPopular is lowercased because bool.ToString gives "True" or "False",
        /// which JSON does not accept.
        /// </summary>
        private static string Element(string name, string category, string dates, int order, bool popular = false, string countries = "\"UK\"", string personae = "\"Student\"")
            => $"{{\"Name\": \"{name}\", \"Category\": \"{category}\", \"Countries\": [{countries}], \"Personae\": [{personae}], {dates}, \"Order\": {order}, \"IsPopular\": {popular.ToString().ToLower()}}}";

        public CommonTests()
        {
            // the travel elements spell their category travel_INFO, Travel_Info and travel_info,
            // yet the nickname "Travel Info" is expected to match all of them; Library is French
            // only, Staff Room is for Staff, and Archive is the only element for DE and Visitor,
            // and it has expired.
            Write("ContentElement.json", "[" + string.Join(",",
                Element("Bus Times", "travel_INFO", Live, 3, popular: true),
                Element("Train Times", "Travel_Info", Today, 1),
                Element("Old Map", "travel_info", Expired, 0, popular: true),
                Element("New Map", "travel_info", Future, 0, popular: true),
                Element("Library", "campus", Live, 2, countries: "\"FR\""),
                Element("Staff Room", "campus", Live, 1, personae: "\"Staff\""),
                Element("Archive", "archive", Expired, 1, countries: "\"DE\"", personae: "\"Visitor\"")) + "]");
            // elements are matched by a category's Nickname, not its Name: the tests search with
            // "Travel Info", while the category itself is listed as "Travel".
            Write("Categories.json", "[{\"Name\": \"Campus\", \"Nickname\": \"Campus\", \"Order\": 2}, {\"Name\": \"Travel\", \"Nickname\": \"Travel Info\", \"Order\": 1}, {\"Name\": \"Archive\", \"Nickname\": \"Archive\", \"Order\": 0}]");
            Write("Countries.json", "[{\"Name\": \"UK\", \"BackgroundImage\": \"uk.jpg\"}, {\"Name\": \"FR\"}, {\"Name\": \"DE\"}]");
            Write("Personae.json", "[{\"Name\": \"Student\"}, {\"Name\": \"Staff\"}, {\"Name\": \"Visitor\"}]");
        }

        private static List<string> Names(IEnumerable<ContentCategoryElement> elements) => elements.Select(e => e.Name).ToList();

        [Fact]
        public void Bootstrap_RegistersEveryService_AndRefusesPersistentData()
        {
            // a local helper, so the same factories can be passed twice, first with persistData
            // false and then true.
            void Begin(bool persistData) => Bootstrap.Begin(() => new LocationService(), () => new BaseUrl(), () => new AlertService(), () => new LocalizeService(),
                                                            () => new FileZipService(), () => new FileDownloadService(), () => new FileStorageService(), () => new LaunchAppService(),
                                                            () => ToolboxLib.Register<ILoggingService>(new LoggingService()), persistData);
            Begin(false);

            Assert.All(new object[]
            {
                ToolboxLib.Resolve<ILocationService>(), ToolboxLib.Resolve<IBaseUrl>(), ToolboxLib.Resolve<IAlertService>(), ToolboxLib.Resolve<ILocalizeService>(),
                ToolboxLib.Resolve<ILaunchAppService>(), ToolboxLib.Resolve<IFileZipService>(), ToolboxLib.Resolve<IFileDownloadService>(), ToolboxLib.Resolve<IFileStorageService>(),
                ToolboxLib.Resolve<ILoggingService>(), ToolboxLib.Resolve<ISettingsService>(), ToolboxLib.Resolve<IContentCategoryService>(), ToolboxLib.Resolve<IContentCategoryElementService>(),
                ToolboxLib.Resolve<ICountryService>(), ToolboxLib.Resolve<IPersonaService>(), ToolboxLib.Resolve<ISplashService>(), ToolboxLib.Resolve<IRepositoryManager>()
            }, Assert.NotNull);
            // asking for persisted data throws NotSupportedException, even after an earlier Begin
            // has registered everything.
            Assert.Throws<NotSupportedException>(() => Begin(true));
        }

        [Fact]
        public void Unzip_OverwritesExistingFiles_AndRefusesAnEntryOutsideTheFolder()
        {
            var errors = new List<string>();
            // registered before the zip service is created, so any errors it logs land in the list
            // that is checked at the end.
            ToolboxLib.Register<ILoggingService>(new RecordingLog(errors));
            var zipService = new FileZipService();
            string Zip(string name, string entry, string text)
            {
                var path = Path.Combine(SyncData, name);
                using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                    writer.Write(text);
                return path;
            }
            Write("Splash.json", "old");

            var zip = Zip("a.zip", "Splash.json", "new");
            Assert.True(zipService.Unzip(zip));
            // opening the archive with FileShare.None would throw if Unzip had left it open, so
            // this shows the handle was released.
            File.Open(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            Assert.True(zipService.Unzip(Zip("b.zip", "Images/x.png", "png")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(SyncData, "Splash.json")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(SyncData, "Images", "x.png")));

            // an entry that climbs out with ../ makes Unzip return false; no escaped.txt is
            // written under Home's Documents folder, and the logged message contains "outside".
            Assert.False(zipService.Unzip(Zip("c.zip", "../escaped.txt", "bad")));
            Assert.False(File.Exists(Path.Combine(Home, "Documents", "escaped.txt")));
            Assert.Contains(errors, e => e.Contains("outside"));
        }

        [Fact]
        public void Elements_AreLiveOfferedAndOrdered_ByCategoryNicknameInAnyCase()
        {
            var service = new ContentCategoryElementService();
            var travel  = new ContentCategory { Nickname = "Travel Info" };

            // Train Times (Order 1) comes before Bus Times (Order 3), and Old Map and New Map drop
            // out on their dates; the FR and Staff calls show that country and persona both
            // filter.
            Assert.Equal(new[] { "Train Times", "Bus Times" }, Names(service.GetContentCategoryElementsAsync(travel, "UK", "Student")));
            Assert.Empty(service.GetContentCategoryElementsAsync(travel, "FR", "Student"));
            Assert.Empty(service.GetContentCategoryElementsAsync(travel, "UK", "Staff"));

            // rewriting the file between calls changes the result, so the service reads
            // ContentElement.json on each call.
            Write("ContentElement.json", "[" + Element("Tram Stops", "Travel Info", Live, 1) + "]");
            Assert.Equal(new[] { "Tram Stops" }, Names(service.GetContentCategoryElementsAsync(travel, "UK", "Student")));
        }

        [Fact]
        public void PopularByNameAndSearch_KeepToLiveOfferedElements()
        {
            var service = new ContentCategoryElementService();

            // all three popular elements are for UK Students, so only the dates decide: Old Map
            // has ended and New Map has not started.
            Assert.Equal(new[] { "Bus Times" }, Names(service.GetPopularElementsAsync("UK", "Student")));
            Assert.Equal(new[] { "Bus Times" }, Names(service.GetContentCategoryElementsByNamesAsync(new List<string> { "Bus Times", "Old Map", "Library" }, "UK", "Student")));
            // the search matches the category in any case as well as the name; "map" names two
            // elements, but neither of them is live.
            Assert.Equal(new[] { "Bus Times", "Train Times" }, Names(service.Search("TRAVEL", "UK", "Student")));
            Assert.Equal(new[] { "Train Times" }, Names(service.Search("train", "UK", "Student")));
            Assert.Empty(service.Search("map", "UK", "Student"));
        }

        [Fact]
        public async Task CategoriesCountriesAndPersonae_AreThoseWithLiveElements()
        {
            // Campus holds only a French element and a Staff one, and Archive's only element has
            // expired, so Travel is the only category for UK Student.
            var categories = await new ContentCategoryService().GetContentCategoriesAsync("UK", "Student");

            Assert.Equal(new[] { "Travel" }, categories.Select(c => c.Name));
            // DE and Visitor appear only on the expired Archive element, so they drop out; FR's
            // only element, Library, is offered to Students.
            Assert.Equal(new[] { "UK", "FR" }, new CountryService().GetCountriesAsync().Select(c => c.Name));
            Assert.Equal(new[] { "Student", "Staff" }, new PersonaService().GetPersonasAsync("UK").Select(p => p.Name));
            Assert.Equal(new[] { "Student" }, new PersonaService().GetPersonasAsync("FR").Select(p => p.Name));
        }

        [Fact]
        public void Splash_HasDefaultsWithoutSplashJson_AndTakesTheCountrysBackground()
        {
            var splashService = new SplashService();

            // with no Splash.json the defaults are splash.jpg and startup.png, but UK's own
            // background from Countries.json takes their place.
            Assert.Equal("splash.jpg", splashService.GetSplashDataAsync("FR").BackgroundImage);
            Assert.Equal("startup.png", splashService.GetSplashDataAsync("FR").LogoImage);
            Assert.Equal("uk.jpg", splashService.GetSplashDataAsync("UK").BackgroundImage);

            // Splash.json replaces the defaults for a country that has no background of its own,
            // while UK still keeps uk.jpg.
            Write("Splash.json", "{\"BackgroundImage\": \"winter.jpg\", \"LogoImage\": \"logo.png\", \"OpenMenuOnLaunch\": true}");
            Assert.Equal("winter.jpg", splashService.GetSplashDataAsync("FR").BackgroundImage);
            Assert.True(splashService.GetSplashDataAsync("FR").OpenMenuOnLaunch);
            Assert.Equal("uk.jpg", splashService.GetSplashDataAsync("UK").BackgroundImage);
        }

        /// <summary>
        /// a log that keeps only the message text, dropping the log type, in a list owned by the
        /// test.
        /// </summary>
        private class RecordingLog : ILoggingService
        {
            private readonly List<string> _messages;

            public RecordingLog(List<string> messages) => _messages = messages;

            public void Log(LogType logType, string message) => _messages.Add(message);
        }
    }
}
