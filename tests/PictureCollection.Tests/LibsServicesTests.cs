/*
 * Tests the storage, profile and highscore services with their background thread and a temporary
 * save folder. ServicesRig points saves at that folder through an environment variable, gives
 * AsyncIO a StorageDevice and starts the background thread with the async IO and highscore
 * services. Its Dispose stops the thread, turns trial mode back on and deletes the folder. Pump
 * and Wait poll with a ten-second limit, since results come back from the background thread. The
 * profile tests save, damage and reload files; the highscore tests reload tables after a thread
 * restart and check the ranking rules directly on the lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Libs.Services.Framework;
using Libs.Services.Highscore;
using Libs.Services.Storage;
using Libs.Services.Storage.Async;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.DB.Util;
using Libs.Services.Storage.Highscore.DB;
using Libs.Services.Storage.Profile;
using Libs.Services.Storage.Profile.DB;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using PictureCollection.Client.Profile.DB;
using PictureCollection.EngineBridge;
using Xunit;

namespace PictureCollection.Tests
{
    public class ServicesHighscoreListFactory : IDBTableFactory
    {
        private readonly int m_id;
        public ServicesHighscoreListFactory(int id) { m_id = id; }
        /// <summary>
        /// Each table is a Highest-mode list of 10 entries with the id it was given.
        /// </summary>
        public DBTableBase Alloc() { return new HighscoreList(HighscoreMode.Highest, m_id, 10); }
    }

    /// <summary>
    /// Highscore tables 1 and 2 (the game has none); table 2 is never written: loading it must leave table 1 alone
    /// </summary>
    public class ServicesHighscoreRegistry : IDBTableRegistry
    {
        public int Count { get { return 2; } }
        /// <summary>
        /// Indexes 0 and 1 give ids 1 and 2; every read makes a new factory.
        /// </summary>
        public IDBTableFactory this[int index] { get { return new ServicesHighscoreListFactory(index + 1); } }
    }

    /// <summary>
    /// The engine's start-up of 004 (EngineLoader): the background thread with the async IO and the
    /// highscore services, a storage manager on a container, and a storage device (WinStorage's part)
    /// on a temp folder.
    /// </summary>
    public sealed class ServicesRig : IDisposable
    {
        /// <summary>
        /// Static, so every rig in the process shares this one folder, and each test keeps apart by
        /// using its own container name under it; Dispose deletes the whole folder.
        /// </summary>
        private static readonly string g_root = Path.Combine(Path.GetTempPath(), "pc-services-" + Guid.NewGuid().ToString("N"));
        private readonly IDBTableRegistry m_highscores;

        public ServicesRig(IDBTableRegistry highscores)
        {
            // Set before the thread and any storage manager start, so every save goes under the
            // temporary folder.
            Environment.SetEnvironmentVariable("PICTURECOLLECTION_SAVE_DIR", g_root);
            AsyncIO.StorageDevice = new StorageDevice();
            m_highscores = highscores;
            StartThread();
        }

        public static string Root { get { return g_root; } }

        public void StartThread()
        {
            BackgroundServiceRegistry registry = new BackgroundServiceRegistry();
            registry.Add(new GenericBackgroundServiceFactory<AsyncIOBackgroundService>(ServiceId.AsyncIO));
            registry.Add(new GenericBackgroundServiceFactory<HighscoreBackgroundService>(ServiceId.Highscore, m_highscores));
            BackgroundServiceThread.ThreadInit(registry, 3);
        }

        public StorageMgr NewStorageMgr(string container)
        {
            StorageMgr mgr = new StorageMgr(container, new ProfileTableRegistry());
            // Pumps once so that the profile load has finished before the manager is returned.
            mgr.TEMP_SetDevice(new StorageDevice());
            Pump(mgr);
            return mgr;
        }

        /// <summary>Runs the frames until the background IO is done, then one more to take the results.</summary>
        public static void Pump(StorageMgr mgr)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Polls every 5 ms and calls Update each time; the extra Update after the loop takes
            // the results of the last IO.
            while (mgr.IsPending(StorageState.None))
            {
                Assert.True(sw.ElapsedMilliseconds < 10000, "storage did not finish");
                mgr.Update();
                Thread.Sleep(5);
            }
            mgr.Update();
        }

        /// <summary>
        /// Unlike Pump, this calls no Update: the status is completed by the background thread
        /// alone.
        /// </summary>
        public static void Wait(IAsyncStatus status)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!status.IsCompleted)
            {
                Assert.True(sw.ElapsedMilliseconds < 10000, "command did not finish");
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            BackgroundServiceThread.ThreadShutdown();
            // Turns trial mode back on so that a test which switched it off does not leave it off
            // for the next rig.
            Guide.SYS_SetTrialMode(true);
            if (Directory.Exists(g_root))
                Directory.Delete(g_root, true);
        }
    }

    public class ProfileStorageTests
    {
        private static IGameOptions Options(StorageMgr mgr)
        {
            return mgr.GetPlayerProfile(PlayerIndex.One).Get<IGameOptions>();
        }

        private static string SavePath(string container)
        {
            return Path.Combine(ServicesRig.Root, container, "default.sav");
        }

        [Fact]
        public void AnInterruptedSaveIsRecoveredFromTheOldFile()
        {
            using (ServicesRig rig = new ServicesRig(null))
            {
                // Trial mode must be off, since a save in trial mode writes nothing.
                Guide.SYS_SetTrialMode(false);
                StorageMgr mgr = rig.NewStorageMgr("Recover");
                Options(mgr).MusicVolume = 60;
                mgr.BeginSaveProfile(PlayerIndex.One);
                ServicesRig.Pump(mgr);
                mgr.Dispose();

                // CmdSave moves .sav to .old before it writes: a crash there leaves a half-written .sav
                string sav = SavePath("Recover");
                string old = Path.ChangeExtension(sav, ".old");
                // Acts out the crash: the good save becomes .old and .sav holds three junk bytes.
                // The reload must take the volume of 60 from .old, and the .old file must be gone
                // afterwards.
                File.Move(sav, old);
                File.WriteAllBytes(sav, new byte[] { 1, 2, 3 });

                StorageMgr fresh = rig.NewStorageMgr("Recover");
                Assert.Equal(60, Options(fresh).MusicVolume);
                Assert.False(File.Exists(old));
                fresh.Dispose();
            }
        }

        [Fact]
        public void AMissingOrBrokenFileGivesTheDefaults()
        {
            using (ServicesRig rig = new ServicesRig(null))
            {
                StorageMgr missing = rig.NewStorageMgr("Missing");
                // A missing file gives the defaults of 200 and 7, with nothing marked dirty.
                Assert.Equal(200, Options(missing).MusicVolume);
                Assert.Equal(7, Options(missing).PictureDelay);
                Assert.False(missing.IsAnythingDirty());
                missing.Dispose();

                Directory.CreateDirectory(Path.Combine(ServicesRig.Root, "Broken"));
                // Eighteen bytes of junk that must not load as a profile; the defaults come back
                // instead.
                File.WriteAllBytes(SavePath("Broken"), new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 });
                StorageMgr broken = rig.NewStorageMgr("Broken");
                Assert.Equal(200, Options(broken).MusicVolume);
                broken.Dispose();
            }
        }

        [Fact]
        public void NothingIsSavedInTrialMode()
        {
            using (ServicesRig rig = new ServicesRig(null))
            {
                // This test leaves trial mode on, so the save writes no file.
                StorageMgr mgr = rig.NewStorageMgr("Trial");
                Options(mgr).MusicVolume = 0;
                mgr.BeginSaveProfile(PlayerIndex.One);
                ServicesRig.Pump(mgr);

                Assert.False(File.Exists(SavePath("Trial")));
                mgr.Dispose();
            }
        }

        [Fact]
        public void AProfileSaveIsPendingUntilTheDeviceHasWrittenIt()
        {
            using (ServicesRig rig = new ServicesRig(null))
            {
                Guide.SYS_SetTrialMode(false);
                // Uses a ProfileMgr directly, without a StorageMgr, so the AsyncIO container and
                // device are set here by hand.
                ProfileMgr mgr = new ProfileMgr(new ProfileTableRegistry());
                mgr.GetPersistencePlayer(PlayerIndex.One).Get<IGameOptions>().MusicVolume = 40;
                Assert.True(mgr.IsDirty(PlayerIndex.One));
                AsyncIO.StorageContainer = "Pending";
                // With no device the save cannot be written, so after three updates the command is
                // still pending. Giving it a device lets it finish, write the file and clear the
                // dirty flag.
                AsyncIO.StorageDevice = null;
                mgr.Save(PlayerIndex.One);
                for (int i = 0; i < 3; i++)
                {
                    Thread.Sleep(5);
                    mgr.Update();
                }
                Assert.True(mgr.CmdPending);

                AsyncIO.StorageDevice = new StorageDevice();
                Stopwatch sw = Stopwatch.StartNew();
                while (mgr.CmdPending)
                {
                    Assert.True(sw.ElapsedMilliseconds < 10000, "save did not finish");
                    mgr.Update();
                    Thread.Sleep(5);
                }
                Assert.True(File.Exists(SavePath("Pending")));
                Assert.False(mgr.IsDirty(PlayerIndex.One));
                mgr.Dispose();
            }
        }
    }

    public class HighscoreServiceTests
    {
        [Fact]
        public void ATableAddedToIsSavedLoadedAndReadBack()
        {
            using (ServicesRig rig = new ServicesRig(new ServicesHighscoreRegistry()))
            {
                StorageMgr mgr = rig.NewStorageMgr("Highscores");
                // Each add returns a status that the background highscore service completes; table
                // 1 gets two scores.
                ServicesRig.Wait(Highscore.BeginAdd(1, "ann", 50));
                ServicesRig.Wait(Highscore.BeginAdd(1, "bob", 70));
                Assert.True(Highscore.IsDirty);

                IAsyncStatus save = Highscore.BeginSave();
                ServicesRig.Wait(save);
                Assert.Equal(AsyncStatus.Completed, save.Status);
                Assert.False(Highscore.IsDirty);
                // Only the table that was added to gets a file; table 2 stays unwritten.
                Assert.True(File.Exists(Path.Combine(ServicesRig.Root, "Highscores", "Highscores1.sav")));
                Assert.False(File.Exists(Path.Combine(ServicesRig.Root, "Highscores", "Highscores2.sav")));

                // a new start: fresh tables, loaded from the files before the first command
                BackgroundServiceThread.ThreadShutdown();
                // The restarted thread builds fresh services whose tables are loaded from the
                // files before the first command runs.
                rig.StartThread();
                IAsyncStatusGet ann = Highscore.BeginGet(1, "ann");
                IAsyncStatusGet bob = Highscore.BeginGet(1, "bob");
                // Only the second get is waited for; the first is then expected to be complete as
                // well.
                ServicesRig.Wait(bob);
                Assert.Equal(AsyncStatus.Completed, ann.Status);
                Assert.Equal(50, ann.Result.Score);
                // The higher score, 70, ranks first and 50 ranks second.
                Assert.Equal(2, ann.Result.Position);
                Assert.Equal(70, bob.Result.Score);
                Assert.Equal(1, bob.Result.Position);

                IAsyncStatusGet nobody = Highscore.BeginGet(1, "nobody");
                ServicesRig.Wait(nobody);
                // A name that is not in the table makes the get fail.
                Assert.Equal(AsyncStatus.Failed, nobody.Status);
                mgr.Dispose();
            }
        }
    }

    public class HighscoreRankingTests
    {
        [Theory]
        [InlineData(HighscoreMode.Highest, "bob", "ann", "cid")]
        [InlineData(HighscoreMode.Lowest, "cid", "ann", "bob")]
        public void TheModeDecidesWhichScoreRanksFirst(HighscoreMode mode, string first, string second, string third)
        {
            // The third argument of Add orders equal scores, the lower one coming first, as the
            // tie check below shows.
            HighscoreList table = new HighscoreList(mode, 1, 10);
            table.Add("ann", 50, 10);
            table.Add("bob", 70, 20);
            table.Add("cid", 30, 30);

            Assert.Equal(1, table.Position(first));
            Assert.Equal(2, table.Position(second));
            Assert.Equal(3, table.Position(third));

            // a player keeps the best score; on the same score the earlier one ranks first
            table.Add(second, mode == HighscoreMode.Highest ? 40 : 60, 40);
            Assert.Equal(50, table.Get(second).Score);
            table.Add("dan", 50, 50);
            Assert.Equal(2, table.Position(second));
            Assert.Equal(3, table.Position("dan"));
        }

        [Fact]
        public void AFullListTakesOnlyABetterScoreThanItsLast()
        {
            HighscoreList table = new HighscoreList(HighscoreMode.Highest, 1, 2);
            table.Add("ann", 50, 10);
            table.Add("bob", 40, 20);

            // The list of 2 is full: 40 at 30 equals the last score but comes later, so it is
            // turned away, while 45 beats 40 and pushes the last entry out.
            table.Add("cid", 40, 30);   // as good as the last but later
            Assert.False(table.IsPresent("cid"));
            Assert.Equal(2, table.Position("bob"));

            table.Add("dan", 45, 40);
            Assert.False(table.IsPresent("bob"));
            Assert.Equal(2, table.Position("dan"));
        }

        [Fact]
        public void ARankingKeepsEachPlayersLatestScore()
        {
            HighscoreRanking table = new HighscoreRanking(1, 10);
            table.Add("ann", 50, 10);
            table.Add("bob", 40, 20);
            // A ranking takes the latest score even when it is worse: 30 at 30 replaces 50, so the
            // other player moves to first.
            table.Add("ann", 30, 30);

            Assert.Equal(30, table.Get("ann").Score);
            Assert.Equal(1, table.Position("bob"));
            Assert.Equal(2, table.Position("ann"));

            // An entry at 5 is older than the stored one at 30, so it is ignored.
            table.Add("ann", 90, 5);    // older than what the table has
            Assert.Equal(30, table.Get("ann").Score);
        }
    }
}
