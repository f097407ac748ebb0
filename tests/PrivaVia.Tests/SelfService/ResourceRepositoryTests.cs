/*
 * Registers a CSV file as a typed resource in ResourceRepository and reads it back, both into Zone
 * objects and as untyped rows. The ResourceDir setting is set through AppSettingsProvider before
 * the repository is created and reset afterwards, and columns missing from the file or empty in a
 * row take the registered defaults.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PrivaVia.F2.SelfService.Common.Resources;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.SelfService
{
    public class ResourceRepositoryTests
    {
        /// <summary>
        /// Target type for the typed read; its property names match the registered column names.
        /// </summary>
        public class Zone
        {
            public string Name { get; set; }
            public long? Fee { get; set; }
            public bool Open { get; set; }
            public string Region { get; set; }
        }

        // A self-service form's CSV resource, registered as the generated initialization code registers it, read from the ResourceDir folder.
        [Fact]
        public void A_registered_CSV_resource_is_read_into_rows_with_the_defaults_of_columns_it_lacks()
        {
            // The setting names a folder under the program's folder.
            string name = "resources-" + Guid.NewGuid().ToString("N"), dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            Directory.CreateDirectory(dir);
            // The file has no Region column, and the South row leaves Fee empty and writes Open as
            // false rather than 0 or 1.
            File.WriteAllText(Path.Combine(dir, "zones.csv"), "Name,Fee,Open\nNorth,12,1\nSouth,,false\n");
            AppSettingsProvider.Initialize(new NameValueCollection { ["ResourceDir"] = name });
            try
            {
                var repository = new ResourceRepository();
                // Fee and Region get the defaults 5 and "Mid"; the last argument names the CSV
                // format with a comma separator.
                repository.InitializeFile("Zones", "Permit", "Zone", new[] { "Name", "Fee", "Open", "Region" }, new[] { "string", "int", "bool", "string" },
                    new object[] { null, 5L, null, "Mid" }, "zones.csv", new[] { "CSV", "," });

                var zones = repository.LoadAndSliceFile<Zone>("Zones", "Permit");
                // North keeps Fee 12, reads Open "1" as True and takes Region "Mid"; South falls
                // back to Fee 5 and reads "false" as False.
                Assert.Equal(new[] { "North:12:True:Mid", "South:5:False:Mid" }, zones.Select(z => $"{z.Name}:{z.Fee}:{z.Open}:{z.Region}"));

                var json = JsonConvert.SerializeObject(repository.LoadAndSliceFile("Zones", "Permit"));
                // The untyped read wraps each value with its display name and display text, shown
                // here for South's defaulted Fee.
                Assert.Contains("\"Fee\":{\"Value\":5,\"DisplayName\":\"Fee\",\"DisplayValue\":\"5\"", json);
                // A resource name that was never registered raises ApplicationException.
                Assert.Throws<ApplicationException>(() => repository.LoadAndSliceFile<Zone>("Unknown", "Permit"));
            }
            finally
            {
                AppSettingsProvider.Initialize(new NameValueCollection());
                Directory.Delete(dir, true);
            }
        }
    }
}
