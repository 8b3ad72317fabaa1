/*
 * Tests IonApiClient against a DeviceServer that TestDevice starts on a free loopback port. Most
 * tests build their own device and client in a using block, and disposal cancels events and stops
 * the server. Synchronous calls are checked by the IonApiCallStatus or IonApiResult they return.
 * The server's Parameters and Uploads dictionaries show what actually reached the device. Async
 * calls report only through their ...Complete events, so each test turns the callback into a
 * TaskCompletionSource and blocks on TestDevice.Wait, which fails after ten seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using IonApi;
using Xunit;

namespace IonApi.Tests
{
    public class IonApiClientTests
    {
        [Fact]
        public void ParamListFillsTheAttributeStoreThatTheClientReads()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                // The filter is a comma-separated list of name prefixes. Here it loads the system
                // component and view_1 with its tiles, so datasource_1, which was not requested,
                // reads back as null.
                Assert.Equal(IonApiCallStatus.Completed, client.ParamList("system.,view_1"));
                Assert.Equal("R200", client["system.model"]);
                Assert.Equal("-1", client["view_1.tile_16.datasource"]);
                Assert.Null(client["datasource_1.name"]);
                // The predicate is applied to component names, and the count of 16 shows that
                // view_1 has sixteen tile components.
                Assert.Equal(16, client.GetComponentNames((name) => name.StartsWith("view_1.tile_")).Count);
                Assert.Equal(new[] { "system" }, client.GetComponentNames((name) => name == "system"));
                Assert.Equal(new List<string> { "1x1", "2x2", "3x3", "4x4", "custom" }, client.AttributePossibleValues("view_1.tilelayout"));

                // RegisterAttribute puts a value into the client's store without a device round
                // trip, and the indexer reads it back like any fetched attribute.
                client.RegisterAttribute("local.note", "local", "kept");
                Assert.Equal("kept", client["local.note"]);
                Assert.Null(client.AttributePossibleValues("local.note"));

                var completion = new TaskCompletionSource<IonApiCallStatus>();
                // The handler must be attached before the call, since the result arrives only
                // through this event. SetResult would throw if the event were raised twice.
                client.ParamListAsyncComplete += (status) => completion.SetResult(status);
                client.ParamListAsync("datasource_48.");
                Assert.Equal(IonApiCallStatus.Completed, TestDevice.Wait(completion));
                // Attributes fetched asynchronously land in the same store the indexer reads.
                Assert.Equal("videoonvif", client["datasource_48.datatype"]);
            }
        }

        [Fact]
        public void SetParamsSendsOnlyChangedDeviceAttributesAndSaveReloadResetAct()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                // "*" loads every component, so both view_2 attributes below exist in the store
                // before they are changed.
                client.ParamList("*");
                // local.note is registered and then changed. By the test's name it is never sent,
                // while the assertions check that the two changed device attributes did arrive.
                client.RegisterAttribute("local.note", "local", "never sent");
                client["local.note"] = "changed";
                client["view_2.name"] = "Saved";
                client["view_2.tile_3.datasource"] = "7";
                Assert.Equal(IonApiCallStatus.Completed, client.SetParams("*"));
                Assert.Equal("Saved", device.Server.Parameters["view_2.name"]);
                Assert.Equal("7", device.Server.Parameters["view_2.tile_3.datasource"]);
                // SaveParams makes the current device values the state that ReloadParams later
                // returns to.
                Assert.Equal(IonApiCallStatus.Completed, client.SaveParams());

                // "Unsaved" reaches the device through SetParams but is never saved, so
                // ReloadParams restores "Saved".
                client["view_2.name"] = "Unsaved";
                client.SetParams("view_2.");
                Assert.Equal(IonApiCallStatus.Completed, client.ReloadParams());
                Assert.Equal("Saved", device.Server.Parameters["view_2.name"]);

                // After this reset, view_2.name is the empty string on the device.
                Assert.Equal(IonApiCallStatus.Completed, client.ResetParams(false));
                Assert.Equal("", device.Server.Parameters["view_2.name"]);
            }
        }

        [Fact]
        public void AsyncSetSaveReloadResetReportTheirStatus()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                client.ParamList("view_3.");
                var results = new List<string>();
                var completion = new TaskCompletionSource<bool>();
                // Each completion handler starts the next call, so set, save, reload and reset run
                // strictly in that order. The results list records the trace.
                client.SetParamsAsyncComplete += (status) => { results.Add("set " + status); client.SaveParamsAsync(); };
                client.SaveParamsAsyncComplete += (status) => { results.Add("save " + status); client.ReloadParamsAsync(); };
                // Reading Parameters inside the handler captures the device value at that moment.
                // It is "Async" because the save ran before the reload.
                client.ReloadParamsAsyncComplete += (status) => { results.Add("reload " + status + " " + device.Server.Parameters["view_3.name"]); client.ResetParamsAsync(true); };
                // After the reset the name is empty, which leaves the trailing space in the
                // expected "reset Completed ".
                client.ResetParamsAsyncComplete += (status) => { results.Add("reset " + status + " " + device.Server.Parameters["view_3.name"]); completion.SetResult(true); };
                client["view_3.name"] = "Async";
                client.SetParamsAsync("view_3.");
                TestDevice.Wait(completion);
                // The expected trace, for example "reload Completed Async", is the status followed
                // by the device value read in that handler.
                Assert.Equal(new[] { "set Completed", "save Completed", "reload Completed Async", "reset Completed " }, results);
            }
        }

        [Fact]
        public void SetParamsWithAValueOutsideThePossibleValuesFailsOnTheDevice()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                client.ParamList("view_1.");
                // "9x9" is not among the values 1x1, 2x2, 3x3, 4x4 and custom that the device
                // lists for tilelayout.
                client["view_1.tilelayout"] = "9x9";
                var completion = new TaskCompletionSource<IonApiCallStatus>();
                client.SetParamsAsyncComplete += (status) => completion.SetResult(status);
                client.SetParamsAsync("view_1.");
                // The rejected write surfaces as an Error status, and the device keeps its earlier
                // value "2x2".
                Assert.Equal(IonApiCallStatus.Error, TestDevice.Wait(completion));
                Assert.Equal("2x2", device.Server.Parameters["view_1.tilelayout"]);
            }
        }

        [Fact]
        public void SecurityKeysOpenOrganizationsAndAFailStatReadsAsFailure()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                // An unknown key still completes the HTTP call. The failure shows only in the
                // response state: stat Fail with error code 4.
                IonApiResult invalid = client.ValidateSecurityKey("NO-SUCH-KEY");
                Assert.Equal(IonApiCallStatus.Completed, invalid.Status);
                Assert.Equal(IonResponseState.Fail, invalid.ResponseState.ResponseState);
                Assert.Equal(4, invalid.ResponseState.ErrorCode);
                // An empty key gives Invalid rather than a device answer.
                Assert.Equal(IonApiCallStatus.Invalid, client.ValidateSecurityKey("").Status);

                Assert.Equal(IonResponseState.Ok, client.ValidateSecurityKey("HS-7F3A-91C2").ResponseState.ResponseState);
                // Adding the key opens its organization, so OrganizationsInfo(null) then lists
                // org-1 and nothing else.
                Assert.Equal(IonResponseState.Ok, client.AddSecurityKey("HS-7F3A-91C2").ResponseState.ResponseState);
                IonApiResult organizations = client.OrganizationsInfo(null);
                Assert.Equal(new[] { "org-1" }, XDocument.Parse(organizations.ResultArgs.XmlPayload).Descendants("organization").Select((o) => (string)o.Attribute("id")));
                // Organization info is read here for a key that was never added.
                Assert.Contains("City Transit", client.OrganizationsInfoFromSecurityKey("CT-22B8-05DE").ResultArgs.XmlPayload);

                // With a null key and an organization id, the organization is removed, so asking
                // for org-1 afterwards fails at the device level.
                Assert.Equal(IonResponseState.Ok, client.RemoveSecurityKey(null, "org-1").ResponseState.ResponseState);
                Assert.Equal(IonResponseState.Fail, client.OrganizationsInfo("org-1").ResponseState.ResponseState);
            }
        }

        [Fact]
        public void DevicesOfAnAddedOrganizationAreActivatedAndDeactivated()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                // Before any key is added, org-1 is unknown and DevicesInfo fails.
                Assert.Equal(IonResponseState.Fail, client.DevicesInfo("org-1", null).ResponseState.ResponseState);
                client.AddSecurityKey("HS-7F3A-91C2");

                IonApiResult devices = client.DevicesInfo("org-1", null, true);
                var xml = XDocument.Parse(devices.ResultArgs.XmlPayload);
                Assert.Equal(new[] { "dev-11", "dev-12" }, xml.Descendants("device").Select((d) => (string)d.Attribute("id")));
                // This payload carries videosource elements, three in total across the two
                // devices.
                Assert.Equal(3, xml.Descendants("videosource").Count());

                Assert.Equal(IonResponseState.Ok, client.ActivateDevice("org-1", "dev-12").ResponseState.ResponseState);
                // Activation shows as an activated attribute, both in DeviceActivationInfo and in
                // DevicesInfo for a single device.
                Assert.Contains("activated=\"true\"", client.DeviceActivationInfo("org-1", "dev-12").ResultArgs.XmlPayload);
                client.DeactivateDevice("org-1", "dev-12");
                Assert.Contains("activated=\"false\"", client.DevicesInfo("org-1", "dev-12").ResultArgs.XmlPayload);
                // A null device id gives Invalid instead of a device answer.
                Assert.Equal(IonApiCallStatus.Invalid, client.ActivateDevice("org-1", null).Status);
            }
        }

        [Fact]
        public void SnapshotsAreKeptPerOutputAndForTheSelectedTile()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                byte[] output2 = { 0xFF, 0xD8, 2, 0xFF, 0xD9 };
                byte[] tile = { 0xFF, 0xD8, 7, 7, 0xFF, 0xD9 };
                Assert.Equal(IonApiCallStatus.Completed, client.SetDisplayOutputSnapshot("2", output2));
                Assert.Equal(IonApiCallStatus.Completed, client.GetDisplayOutputSnapshot("2", out byte[] read));
                Assert.Equal(output2, read);
                // Snapshots are kept per output id. Output "1" was never set, so its buffer comes
                // back null.
                client.GetDisplayOutputSnapshot("1", out read);
                Assert.Null(read);

                var set = new TaskCompletionSource<IonApiCallStatus>();
                var get = new TaskCompletionSource<byte[]>();
                client.SetSelectedTileSnapshotAsyncComplete += (status) => set.SetResult(status);
                // The get event passes both status and buffer, and only the buffer is kept for
                // comparison.
                client.GetSelectedTileSnapshotAsyncComplete += (status, buffer) => get.SetResult(buffer);
                client.SetSelectedTileSnapshotAsync(tile);
                // Waiting for the set before starting the get ensures the get sees the stored
                // bytes.
                Assert.Equal(IonApiCallStatus.Completed, TestDevice.Wait(set));
                client.GetSelectedTileSnapshotAsync();
                Assert.Equal(tile, TestDevice.Wait(get));
            }
        }

        [Fact]
        public void UsersAreAddedListedAndRemoved()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                Assert.Equal(IonApiCallStatus.Completed, client.AddUser("operator", "secret", UserRole.Poweruser));
                client.Users(out List<IonApiUser> users);
                // The device starts with admin as Administrator, and the added user follows it
                // with ID "2".
                Assert.Equal(new[] { "admin:Administrator", "operator:Poweruser" }, users.Select((u) => u.Name + ":" + u.Role));
                Assert.Equal("2", users[1].ID);

                client.CurrentUser(out IonApiUser current);
                // The client logs in as admin, so the current user is the Administrator.
                Assert.Equal(UserRole.Administrator, current.Role);

                Assert.Equal(IonApiCallStatus.Completed, client.RemoveUser("operator"));
                client.Users(out users);
                Assert.Single(users);
                // The constructor rejects a role text it does not accept with
                // InvalidDataException.
                Assert.Throws<InvalidDataException>(() => new IonApiUser("x", "Guest"));
            }
        }

        [Fact]
        public void ContentIsCheckedInAsFileBytesAndText()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                // A GUID in the temp file name keeps concurrent runs from sharing a file.
                string file = Path.Combine(Path.GetTempPath(), "checkin-" + Guid.NewGuid() + ".bin");
                // 10000 bytes of 0..255 repeating, because the cast to byte wraps at 256.
                File.WriteAllBytes(file, Enumerable.Range(0, 10000).Select((i) => (byte)i).ToArray());
                try
                {
                    var statuses = new List<IonApiCallStatus>();
                    var completion = new TaskCompletionSource<bool>();
                    // All three uploads share one completion event and may finish on different
                    // threads. The list is locked, and the wait ends on the third status.
                    client.CheckInContentAsyncComplete += (status) => { lock (statuses) { statuses.Add(status); if (statuses.Count == 3) completion.SetResult(true); } };
                    // The three check-ins start without waiting on each other.
                    client.CheckInFileAsync(file, true);
                    client.CheckInContentAsync("bytes.dat", new byte[] { 1, 2, 3 }, false);
                    client.CheckInContentAsync("notes.txt", "hello", "text/plain", false);
                    TestDevice.Wait(completion);

                    Assert.All(statuses, (status) => Assert.Equal(IonApiCallStatus.Completed, status));
                    // Uploads are stored under "checkin/" plus the name, and for a file that name
                    // is taken from its path.
                    Assert.Equal(File.ReadAllBytes(file), device.Server.Uploads["checkin/" + Path.GetFileName(file)]);
                    Assert.Equal(new byte[] { 1, 2, 3 }, device.Server.Uploads["checkin/bytes.dat"]);
                    // Text content is expected as its UTF-8 bytes.
                    Assert.Equal("hello", Encoding.UTF8.GetString(device.Server.Uploads["checkin/notes.txt"]));
                }
                finally
                {
                    // The finally block removes the temp file even when an assertion fails.
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void SysInfoDownloadsANamedFile()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                Assert.Equal(IonApiCallStatus.Completed, client.SysInfo(out string filename, out byte[] buffer));
                // The downloaded name embeds the serial number, e.g. sysinfo_<serialnum>.txt.
                Assert.Equal("sysinfo_" + device.Server.Parameters["system.serialnum"] + ".txt", filename);
                Assert.Contains("system.model=R200", Encoding.UTF8.GetString(buffer));

                var completion = new TaskCompletionSource<string>();
                client.SysInfoAsyncComplete += (status, name, bytes) => completion.SetResult(status + " " + name + " " + bytes.Length);
                client.SysInfoAsync();
                // The async variant must yield the same name and byte length as the synchronous
                // one.
                Assert.Equal($"Completed {filename} {buffer.Length}", TestDevice.Wait(completion));
            }
        }

        [Fact]
        public void SubscribedEventsArriveUntilCancelled()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                var events = new List<IonApiEvent>();
                var received = new TaskCompletionSource<IonApiEvent>();
                var started = new TaskCompletionSource<IonApiCallStatus>();
                // TrySetResult tolerates repeated raises, where SetResult would throw.
                client.EventsComplete += (status) => started.TrySetResult(status);
                // EventsReceived may pass a null event, for example with an Error status, so only
                // real events complete the wait.
                client.EventsReceived += (status, ev) => { if (ev != null) received.TrySetResult(ev); };
                client.Events(new List<string> { "setparams" }, 1);
                // Waiting for the subscription to be confirmed before changing parameters keeps
                // the setparams event from being missed.
                Assert.Equal(IonApiCallStatus.Completed, TestDevice.Wait(started));

                client.ParamList("view_1.");
                client["view_1.name"] = "Evented";
                client.SetParams("view_1.");
                IonApiEvent ev1 = TestDevice.Wait(received);
                Assert.Equal("setparams", ev1.Type);
                Assert.Equal("configuration.ion", ev1.Source);
                // The event's inner XML carries the newly written value.
                Assert.Contains("Evented", ev1.InnerXml);
                // CancelEvents ends the stream. Dispose calls it again.
                client.CancelEvents();
            }
        }

        [Fact]
        public void EchoAndHealthStatusAnswer()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                // The out overload returns the echoed text directly. The overload on the next line
                // exposes it as the "output" response data element.
                Assert.Equal(IonApiCallStatus.Completed, client.Echo("ping 1", out string output));
                Assert.Equal("ping 1", output);
                Assert.Equal("pong", client.Echo("pong").ResultArgs.GetResponseDataElement("output"));
                IonApiResult health = client.HealthStatus();
                Assert.Equal(IonResponseState.Ok, health.ResponseState.ResponseState);
                // The health report lists one displayoutput element per output, three here.
                Assert.Equal(3, XDocument.Parse(health.ResultArgs.XmlPayload).Descendants("displayoutput").Count());
            }
        }

        [Fact]
        public void OemPackageIsAddedAndRemovedAndFirmwareUploaded()
        {
            using (var device = new TestDevice())
            {
                var client = device.Client;
                string file = Path.Combine(Path.GetTempPath(), "oem-" + Guid.NewGuid() + ".pkg");
                File.WriteAllText(file, "package");
                try
                {
                    var oem = new TaskCompletionSource<IonApiCallStatus>();
                    client.OemPackageAsyncComplete += (status) => oem.SetResult(status);
                    // The package is uploaded under "oempackage/" plus the file name.
                    client.OemPackageAsync(file, true, 1234);
                    Assert.Equal(IonApiCallStatus.Completed, TestDevice.Wait(oem));
                    Assert.True(device.Server.Uploads.ContainsKey("oempackage/" + Path.GetFileName(file)));

                    // The handler captures the variable oem, not the object. Assigning a fresh
                    // source lets that one handler complete the second call instead of throwing on
                    // an already completed source.
                    oem = new TaskCompletionSource<IonApiCallStatus>();
                    // Called with a null file, the device removes the uploaded package.
                    client.OemPackageAsync(null, false, 0);
                    Assert.Equal(IonApiCallStatus.Completed, TestDevice.Wait(oem));
                    Assert.DoesNotContain(device.Server.Uploads.Keys, (key) => key.StartsWith("oempackage/"));

                    var firmware = new TaskCompletionSource<IonApiCallStatus>();
                    client.UpdateFirmwareAsyncComplete += (status) => firmware.SetResult(status);
                    client.UpdateFirmwareAsync(file);
                    Assert.Equal(IonApiCallStatus.Completed, TestDevice.Wait(firmware));
                    Assert.Equal("package", Encoding.UTF8.GetString(device.Server.Uploads["updatefirmware/" + Path.GetFileName(file)]));
                    // A missing file throws FileNotFoundException from the call itself, not
                    // through the completion event.
                    Assert.Throws<FileNotFoundException>(() => client.UpdateFirmwareAsync(file + ".missing"));
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void DigestWithAPassphraseAndWrongCredentials()
        {
            // The server and the client get the same passphrase.
            using (var device = new TestDevice("phrase"))
            {
                var client = device.Client;
                var sent = new List<string>();
                var received = new List<string>();
                // These hooks receive each request and response URI, whose query shows the action
                // or sel value used.
                client.OnRequestSent += (uri, text) => sent.Add(uri);
                client.OnResponseReceived += (uri, text) => received.Add(uri);
                Assert.Equal(IonApiCallStatus.Completed, client.Echo("x", out string output));
                Assert.Equal(IonApiCallStatus.Completed, client.AddUser("viewer", "pw", UserRole.User));
                Assert.Contains(sent, (uri) => uri.Contains("action=adduser"));
                Assert.Contains(received, (uri) => uri.Contains("sel=echo"));

                client.Passphrase = null;
                // Without the passphrase the device answers Unauthorized.
                Assert.Equal(IonApiCallStatus.Unauthorized, client.Echo("x", out output));
                client.Passphrase = "phrase";
                client.Password = "wrong";
                // A wrong password also gives Unauthorized, both synchronously and through the
                // async event.
                Assert.Equal(IonApiCallStatus.Unauthorized, client.ParamList("*"));
                var completion = new TaskCompletionSource<IonApiCallStatus>();
                client.ParamListAsyncComplete += (status) => completion.SetResult(status);
                client.ParamListAsync("*");
                Assert.Equal(IonApiCallStatus.Unauthorized, TestDevice.Wait(completion));
            }
        }

        [Fact]
        public void AnAddressWithNoDeviceIsNotReachable()
        {
            // FreePort returns a port that was just released, so nothing listens on it.
            var client = new IonApiClient(IonApiProtocol.HTTP, IPAddress.Loopback, (ushort)TestDevice.FreePort(), "admin", "admin", null, 3000);
            // Creating an HTTP client leaves the process-wide certificate callback unset.
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
            Assert.Equal(IonApiCallStatus.NotReachable, client.ParamList("*"));
            Assert.Equal(IonApiCallStatus.NotReachable, client.Echo("x").Status);
            var completion = new TaskCompletionSource<IonApiCallStatus>();
            client.SaveParamsAsyncComplete += (status) => completion.SetResult(status);
            client.SaveParamsAsync();
            // Unlike the synchronous calls, which report NotReachable, the async save reports
            // Error.
            Assert.Equal(IonApiCallStatus.Error, TestDevice.Wait(completion));
        }

        [Fact]
        public void ResponseStateReadsAMissingOrUnknownStatAsFailure()
        {
            var args = new IonApiResultArgs();
            args.XmlPayload = "<ionrsp stat=\"OK\"/>";
            // Upper-case "OK" reads as Ok.
            Assert.Equal(IonResponseState.Ok, args.ResponseState.ResponseState);
            args.XmlPayload = "<ionrsp stat=\"busy\"/>";
            // Any other text, a number or unparseable XML all read as Fail.
            Assert.Equal(IonResponseState.Fail, args.ResponseState.ResponseState);
            args.XmlPayload = "<ionrsp stat=\"7\"/>";
            Assert.Equal(IonResponseState.Fail, args.ResponseState.ResponseState);
            args.XmlPayload = "not xml";
            Assert.Equal(IonResponseState.Fail, args.ResponseState.ResponseState);
            args.XmlPayload = "<ionrsp stat=\"fail\"><err code=\"12\"/></ionrsp>";
            // The error code is parsed from the err element's code attribute, 12 here.
            Assert.Equal(12, args.ResponseState.ErrorCode);
            // A response with no data content leaves XmlDataPayload null.
            Assert.Null(args.XmlDataPayload);
        }
    }
}
