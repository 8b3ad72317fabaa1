/*
 * Checks the plugin definition's fixed identity, its help page caching and its single license
 * request, plus the firmware version check in IonSdsPluginHelper. Tests share the "plugin"
 * collection fixture, which is reset to the Administration environment before each test.
 */
using System;
using System.Linq;
using IonSdsPlugin.Admin;
using VideoOS.Platform;
using VideoOS.Platform.License;
using Xunit;

namespace IonSdsPlugin.Tests
{
    [Collection("plugin")]
    public class DefinitionTests
    {
        public DefinitionTests(PluginHost host)
        {
            // xUnit builds a new instance for each test, so the reset runs before every test.
            host.Reset(EnvironmentType.Administration);
        }

        [Fact]
        public void TheDefinitionNamesThePluginShowsItsHelpPageAndRequestsItsLicense()
        {
            var definition = new IonSdsPluginDefinition();
            Assert.Equal(new Guid("3C49AA26-376C-4ddc-8523-FE284CB8C964"), definition.Id);
            Assert.Equal("ALTETIX", definition.Name);
            Assert.Equal("ALTETIX", definition.Manufacturer);
            // VersionString must equal the assembly's version.
            Assert.Equal(typeof(IonSdsPluginDefinition).Assembly.GetName().Version.ToString(), definition.VersionString);
            Assert.NotNull(definition.Icon);

            var helpPage = definition.GenerateUserControl();
            Assert.IsType<HelpPage>(helpPage);
            // The same HelpPage is returned until it is disposed, after which a new one is
            // created.
            Assert.Same(helpPage, definition.GenerateUserControl());
            helpPage.Dispose();
            Assert.NotSame(helpPage, definition.GenerateUserControl());

            LicenseInformation license = definition.PluginLicenseRequest.Single();
            Assert.Equal("Secure Display Station Licenses", license.Name);
            Assert.Equal("ALTETIX-IonSdsPlugin", license.LicenseType);
            // Changing Counter on a returned entry must not show up in a later read of
            // PluginLicenseRequest.
            license.Counter = 99;
            Assert.NotEqual(99, definition.PluginLicenseRequest.Single().Counter);
        }

        [Fact]
        public void OnlySupportedFirmwareVersionsPass()
        {
            Assert.True(IonSdsPluginHelper.IsSupportedVersion("6.8.4.0"));
            Assert.True(IonSdsPluginHelper.IsSupportedVersion("15.5.19.6"));
            Assert.True(IonSdsPluginHelper.IsSupportedVersion("0.1.2.3"));
            Assert.False(IonSdsPluginHelper.IsSupportedVersion("6.8.3.12"));
            // A three-part version and an empty string fail, while a non-numeric string throws an
            // ArgumentException or a type derived from it.
            Assert.False(IonSdsPluginHelper.IsSupportedVersion("0.1.2"));
            Assert.False(IonSdsPluginHelper.IsSupportedVersion(""));
            Assert.ThrowsAny<ArgumentException>(() => IonSdsPluginHelper.IsSupportedVersion("six"));
        }
    }
}
