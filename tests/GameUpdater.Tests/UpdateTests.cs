/*
 * Drives the download engine end to end against a local HTTP server, each test in its own
 * sandboxed domain so that Download.Instance and Globals start fresh. Runs started through
 * StartUpdateSystem, StartUpdateSystemFull or the patch entry points go on after the call returns,
 * so the tests poll until the label shows message 9. By contrast, StartDownloadFilesList followed
 * by StartUpdateSystem(true) handles a list and its files before returning and reports success as
 * a bool. The cases cover changed and missing files, the full and patch folders, cancelling,
 * reserve servers, soft and erased files, archive entries aimed outside the client folder, the
 * self-check and server status.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace GameUpdater.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void QuickCheckFetchesChangedAndMissingFilesAndKeepsUpToDateOnes()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    // Three listed files: one whose client copy already matches its MD5, one with
                    // different content and one absent, so exactly two should be fetched.
                    server.Publish("fast", @"\system\same.dat", "same", @"\system\changed.dat", "new", @"\textures\missing.utx", "missing");
                    Globals.fastUpdateURL = server.Url + "fast/";
                    File.WriteAllText(Sandbox.Client(@"\system\same.dat"), "same");
                    File.WriteAllText(Sandbox.Client(@"\system\changed.dat"), "old");
                    var download = Download.Instance;

                    // The run continues after this call returns, hence the polling wait below.
                    download.StartUpdateSystem();

                    // If the wait gives up, the failure message shows the label as it was at that
                    // moment.
                    Assert.True(Sandbox.WaitFor(() => download.Label == UILanguage.GetVariable(9)), download.Label);
                    Assert.Equal("new", File.ReadAllText(Sandbox.Client(@"\system\changed.dat")));
                    Assert.Equal("missing", File.ReadAllText(Sandbox.Client(@"\textures\missing.utx")));
                    Assert.Equal("same", File.ReadAllText(Sandbox.Client(@"\system\same.dat")));
                    string log = Sandbox.Log();
                    // An up-to-date file gets only a check line in the log, while changed and
                    // missing files also get a download line.
                    Assert.Contains("Check file: /system/same.dat", log);
                    Assert.DoesNotContain("Download file: /system/same.dat", log);
                    Assert.Contains("Download file: /system/changed.dat", log);
                    Assert.Contains("Download file: /textures/missing.utx", log);
                    // Maximum2 ends at 3, the number of listed files, not at the 2 downloads.
                    Assert.Equal(3, download.Maximum2);
                    Assert.Equal("100%", download.Percent2);
                    Assert.Equal("100%", download.Percent1);
                    // Once the run ends, the check and start buttons are enabled again and cancel
                    // is disabled.
                    Assert.True(download.SimpleCheckActive && download.FullCheckActive && download.StartActive);
                    Assert.False(download.CancelActive);
                }
            });
        }

        [Fact]
        public void FullCheckBringsTheFullListThenTheQuickList()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    // both.dat has different content in the two lists, so its final content shows
                    // which list ran last.
                    server.Publish("full", @"\system\both.dat", "full", @"\maps\full.unr", "full only");
                    server.Publish("fast", @"\system\both.dat", "fast");
                    Globals.fullUpdateURL = server.Url + "full/";
                    Globals.fastUpdateURL = server.Url + "fast/";

                    Download.Instance.StartUpdateSystemFull();

                    Assert.True(Sandbox.WaitFor(() => File.ReadAllText(Sandbox.Client(@"\system\both.dat")) == "fast"
                                                      && Download.Instance.Label == UILanguage.GetVariable(9)), Download.Instance.Label);
                    // The file listed only in the full folder is still present after the quick
                    // pass.
                    Assert.Equal("full only", File.ReadAllText(Sandbox.Client(@"\maps\full.unr")));
                }
            });
        }

        [Fact]
        public void OtherSkillAndNoSleepUpdatesTakeTheirOwnServerFolders()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    Globals.fastUpdateURL = server.Url + "fast/";
                    Globals.otherUpdateURL = server.Url + "other/";
                    Globals.SkillpatchUpdateURL = server.Url + "skill/";
                    Globals.NoSleepPatchUpdateURL = server.Url + "nosleep/";
                    // Each run's folder is published just before that run starts, so a run that
                    // read another folder would miss its file and its wait would time out.
                    var runs = new Tuple<string, Action>[]
                    {
                        Tuple.Create("other", (Action)Download.Instance.StartUpdateOther),
                        Tuple.Create("skill", (Action)Download.Instance.StartUpdateSkill),
                        Tuple.Create("nosleep", (Action)Download.Instance.StartUpdateNoSleep)
                    };
                    foreach (var run in runs)
                    {
                        string listed = @"\system\" + run.Item1 + ".dat";
                        server.Publish(run.Item1, listed, run.Item1);

                        // Each run is waited for before the next one begins, so only one run is
                        // active at a time.
                        run.Item2();

                        Assert.True(Sandbox.WaitFor(() => File.Exists(Sandbox.Client(listed))
                                                          && Download.Instance.Label == UILanguage.GetVariable(9)), run.Item1 + ": " + Download.Instance.Label);
                        Assert.Equal(run.Item1, File.ReadAllText(Sandbox.Client(listed)));
                    }
                }
            });
        }

        [Fact]
        public void CancelStopsTheRunAndFreesTheCheckButtons()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    server.Publish("fast", @"\system\a.dat", "a");
                    Globals.fastUpdateURL = server.Url + "fast/";
                    var download = Download.Instance;
                    // Loads the list without starting the file pass, which leaves a point to set
                    // cancel before any file is fetched.
                    Assert.True(download.StartDownloadFilesList(false));

                    // A cancel set before the pass makes it return false at once with message 1.
                    // It also re-enables the check buttons and clears the flag, so the next run
                    // starts normally.
                    download.Cancel = true;

                    Assert.False(download.StartUpdateSystem(true));
                    Assert.Equal(UILanguage.GetVariable(1), download.Label);
                    Assert.True(download.SimpleCheckActive && download.FullCheckActive);
                    Assert.False(download.CancelActive);
                    Assert.False(download.Cancel);
                    // Nothing was written for the listed file.
                    Assert.False(File.Exists(Sandbox.Client(@"\system\a.dat")));
                }
            });
        }

        [Fact]
        public void ReserveServerServesWhenTheMainOneFailsAndErrorsAreLoggedWhenBothDo()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    var download = Download.Instance;
                    // A port that FreePort has just released, so nothing listens there and every
                    // request to it fails.
                    string down = "http://127.0.0.1:" + Sandbox.FreePort() + "/fast/";
                    server.Publish("fast", @"\system\list.dat", "reserve list");
                    Globals.fastUpdateURL = down;
                    Globals.reserv_fastUpdateURL = server.Url + "fast/";

                    // The main fast folder is down, so both the list and its file come from the
                    // reserve folder.
                    Assert.True(download.StartDownloadFilesList(false) && download.StartUpdateSystem(true));
                    Assert.Equal("reserve list", File.ReadAllText(Sandbox.Client(@"\system\list.dat")));

                    // the main server has the list but not the file
                    server.Publish("main", @"\system\file.dat", "reserve file");
                    // Removing only the zip keeps the main list usable, so the fallback is tested
                    // for one file rather than for the whole list.
                    server.Delete("main/system/file.dat.zip");
                    server.Publish("fast", @"\system\file.dat", "reserve file");
                    Globals.fastUpdateURL = server.Url + "main/";
                    Assert.True(download.StartDownloadFilesList(false) && download.StartUpdateSystem(true));
                    Assert.Equal("reserve file", File.ReadAllText(Sandbox.Client(@"\system\file.dat")));

                    // the skill and no-sleep patches fall back to their own reserve folders, for the list and for a file
                    Globals.reserv_SkillpatchUpdateURL = server.Url + "skill/";
                    Globals.reserv_NoSleepPatchUpdateURL = server.Url + "nosleep/";
                    foreach (var patch in new[] { "skill", "nosleep" })
                    {
                        bool skill = patch == "skill";
                        string listed = @"\system\" + patch + ".dat";
                        server.Publish(patch, listed, "reserve " + patch);
                        // Both patch addresses point at the dead port, so only the patch reserve
                        // folders can answer.
                        Globals.SkillpatchUpdateURL = Globals.NoSleepPatchUpdateURL = down;
                        // The last two flags are skill and its negation, so each pass selects
                        // exactly one patch and that patch's addresses.
                        Assert.True(download.StartDownloadFilesList(false, false, skill, !skill) && download.StartUpdateSystem(true, false, skill, !skill));
                        Assert.Equal("reserve " + patch, File.ReadAllText(Sandbox.Client(listed)));
                        // Deleting the client copy makes the next run fetch the file again, this
                        // time with the main list answering but its zip missing.
                        File.Delete(Sandbox.Client(listed));
                        server.Publish("main", listed, "reserve " + patch);
                        server.Delete("main/system/" + patch + ".dat.zip");
                        Globals.SkillpatchUpdateURL = Globals.NoSleepPatchUpdateURL = server.Url + "main/";
                        if (skill) download.StartUpdateSkill(); else download.StartUpdateNoSleep();
                        Assert.True(Sandbox.WaitFor(() => File.Exists(Sandbox.Client(listed))
                                                          && download.Label == UILanguage.GetVariable(9)), patch + ": " + download.Label);
                    }

                    // With both addresses down, the list fails. The label then begins with message
                    // 6 filled in with " 1:", and the log holds error code 1.
                    Globals.fastUpdateURL = Globals.reserv_fastUpdateURL = down;
                    Assert.False(download.StartDownloadFilesList(false));
                    Assert.StartsWith(UILanguage.GetVariable(6).Replace("%S", " 1:"), download.Label);
                    Assert.Contains("Error code 1 => ", Sandbox.Log());

                    // With the reserve off, the same failure reports code 2 instead, and the
                    // quick-check button is enabled again.
                    Globals.useReservUpdate = false;
                    Assert.False(download.StartDownloadFilesList(false));
                    Assert.StartsWith(UILanguage.GetVariable(6).Replace("%S", " 2:"), download.Label);
                    Assert.Contains("Error code 2 => ", Sandbox.Log());
                    Assert.True(download.SimpleCheckActive);
                }
            });
        }

        [Fact]
        public void EngineKeepsSoftFilesErasesListedOnesAndWritesNothingOutsideTheTarget()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    // option.ini is listed under both system and system_eng, but only the system
                    // copy exists on the client beforehand.
                    server.Publish("fast", @"\system\option.ini", "server", @"\system_eng\option.ini", "server", @"\system\c.dat", "c", @"\root.dat", "root");
                    // Replaces c.dat's archive with one that also holds an entry whose name climbs
                    // two folders up. The run is expected to extract c.dat and not to create
                    // evil.dat.
                    server.Zip("fast/system/c.dat.zip", "c.dat", "c", "../../evil.dat", "evil");
                    Globals.fastUpdateURL = server.Url + "fast/";
                    Globals.softCheck = new[] { "option.ini" };
                    // Here the erase entry is the file's full client path, and the file must be
                    // gone after the run.
                    Globals.eraseList = new[] { Sandbox.Client(@"\system\old.bin") };
                    File.WriteAllText(Sandbox.Client(@"\system\option.ini"), "mine");
                    File.WriteAllText(Sandbox.Client(@"\system\old.bin"), "old");

                    Assert.True(Download.Instance.StartDownloadFilesList(false) && Download.Instance.StartUpdateSystem(true));

                    Assert.Equal("mine", File.ReadAllText(Sandbox.Client(@"\system\option.ini")));
                    Assert.Equal("server", File.ReadAllText(Sandbox.Client(@"\system_eng\option.ini")));
                    Assert.False(File.Exists(Sandbox.Client(@"\system\old.bin")));
                    Assert.Equal("c", File.ReadAllText(Sandbox.Client(@"\system\c.dat")));
                    // A file at the root of the list lands in the current directory, which the
                    // sandbox sets to the base folder.
                    Assert.Equal("root", File.ReadAllText(@".\root.dat"));
                    Assert.False(File.Exists("evil.dat"));
                }
            });
        }

        [Fact]
        public void SelfCheckPassesOnTheSameVersionAndStopsWhenNoVersionOrNoNewUpdaterCanBeFetched()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    var download = Download.Instance;
                    // A leftover downloaded-updater file, which a passing self-check is expected
                    // to delete.
                    string stale = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "new.GameUpdater.exe");
                    string down = "http://127.0.0.1:" + Sandbox.FreePort() + "/version.txt";
                    server.Write("version.txt", "1.2");
                    Globals.currentVersion = "1.2";
                    Globals.txtVersionURL = down;
                    Globals.reserv_txtVersionURL = server.Url + "version.txt";
                    File.WriteAllText(stale, "stale");

                    // The main version address is down and the reserve returns the same version,
                    // so the check passes.
                    Assert.True(download.CheckSelf());
                    Assert.False(File.Exists(stale));

                    Globals.reserv_txtVersionURL = down;
                    // With no version address answering, the check fails. It sets message 5 filled
                    // in with the leftover file's path and leaves all three buttons disabled.
                    Assert.False(download.CheckSelf());
                    Assert.Equal(UILanguage.GetVariable(5).Replace("%S", stale), download.Label);
                    Assert.False(download.SimpleCheckActive || download.FullCheckActive || download.StartActive);

                    // a newer version whose updater can't be fetched: no address answers, or the download fails
                    server.Write("version.txt", "1.3");
                    Globals.txtVersionURL = server.Url + "version.txt";
                    Globals.updaterURL = Globals.reserv_updaterURL = down;
                    // Version 1.3 is newer than 1.2, but neither updater address answers, so the
                    // check fails with the same message.
                    Assert.False(download.CheckSelf());
                    Assert.Equal(UILanguage.GetVariable(5).Replace("%S", stale), download.Label);
                    // Value1 does not reach 100 within one second, which shows that no download
                    // started.
                    Assert.False(Sandbox.WaitFor(() => download.Value1 == 100, 1)); // no download was tried
                    var broken = new TcpListener(IPAddress.Loopback, 0);
                    broken.Start();
                    // A bare TCP server that answers the first request with 200 and the second
                    // with 500, so the updater address exists but fetching the file fails.
                    new Thread(() =>
                    {
                        foreach (string status in new[] { "200 OK", "500 Internal Server Error" }) // HEAD, then GET
                            using (var client = broken.AcceptTcpClient())
                            {
                                var stream = client.GetStream();
                                // Reads the request only to consume it; its content is ignored.
                                stream.Read(new byte[4096], 0, 4096);
                                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                                stream.Write(reply, 0, reply.Length);
                            }
                    }) { IsBackground = true }.Start();
                    // Only the main updater address points here, while the reserve stays at the
                    // dead port.
                    Globals.updaterURL = "http://" + broken.LocalEndpoint + "/GameUpdater.exe";
                    Assert.False(download.CheckSelf());
                    Assert.Equal(UILanguage.GetVariable(5).Replace("%S", stale), download.Label);
                    broken.Stop();
                }
            });
        }

        [Fact]
        public void ServerStatusFollowsTheServersAndTheOnlineCount()
        {
            Sandbox.Run(() =>
            {
                using (var server = new UpdateServer())
                {
                    // Started but never accepting: connections still complete through the listen
                    // backlog, which is enough for the status check to report the server as up.
                    var open = new TcpListener(IPAddress.Loopback, 0);
                    open.Start();
                    string openAddr = "127.0.0.1:" + ((IPEndPoint)open.LocalEndpoint).Port;
                    // A released port, where connections are refused.
                    string closedAddr = "127.0.0.1:" + Sandbox.FreePort();
                    server.Write("online.txt", "42");
                    Globals.txtOnlineURL = server.Url + "online.txt";
                    Globals.useLoginStatus = Globals.useGameStatus = Globals.useOnline = true;
                    Globals.autorefresInterval = 1;
                    Globals.loginServerAddr = openAddr;
                    Globals.gameServerAddr = closedAddr;
                    var download = Download.Instance;

                    // Starts the status refresh. With the interval at 1 it repeats, which the
                    // address swap below relies on.
                    download.Refresh();

                    // Login is reachable, game is not, and Online holds the file's text unchanged.
                    Assert.True(Sandbox.WaitFor(() => download.Login && !download.Game && download.Online == "42"));
                    Globals.loginServerAddr = closedAddr;
                    Globals.gameServerAddr = openAddr;
                    // A later refresh picks up the swapped addresses without another call.
                    Assert.True(Sandbox.WaitFor(() => !download.Login && download.Game));
                    open.Stop();
                }
            });
        }
    }
}
