/*
 * Every test shares the one MusicManager instance. Each test instance subscribes six recording
 * handlers, points the manager at a fresh temporary phone folder and starts it. Dispose stops the
 * manager, unsubscribes those same handlers and deletes the folder. Handlers append "Event:ID"
 * under a lock and pulse waiters, and waitFor blocks until all named entries appear. Tests steer
 * timing through mOnMoving, which runs inside the Moving handler, so pausing or removing from
 * there happens while a chosen task is moving. Test parallelization is disabled for the assembly,
 * so tests on the shared manager never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using InstallerManagerUtils;
using MobileUtil2;
using Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallerManagerUtils.Tests
{
    /// <summary>
    /// Drives the shared manager against a phone folder under a temporary directory and records
    /// every event as "Event:ID".
    /// </summary>
    public class MusicManagerTests : IDisposable
    {
        /// <summary>
        /// Caps each waitFor call as a whole, not each single wakeup.
        /// </summary>
        static readonly TimeSpan sTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The manager is shared, so Dispose must take these handlers off again or later tests
        /// would record into this instance's list.
        /// </summary>
        MusicManager mManager = (MusicManager)MusicManager.GetInstance();
        /// <summary>
        /// The N format gives a hyphen-free GUID, so each test instance gets its own folder.
        /// </summary>
        string mFolder = Path.Combine(Path.GetTempPath(), "music-tests-" + Guid.NewGuid().ToString("N"));
        List<string> mEvents = new List<string>();
        /// <summary>
        /// Filled in subscription order, which the indices 0 to 5 in Dispose depend on.
        /// </summary>
        List<EventHandler<MusicTaskArgs>> mHandlers = new List<EventHandler<MusicTaskArgs>>();
        /// <summary>
        /// Written under the mEvents lock, so it holds the count from the most recently recorded
        /// event.
        /// </summary>
        int mLastSucceededCount;
        Action<NewTask> mOnMoving = task => { };

        public MusicManagerTests()
        {
            mManager.WaitingMove += record("WaitingMove");
            mManager.Moving += record("Moving");
            mManager.MoveSucceeded += record("MoveSucceeded");
            mManager.MoveFailed += record("MoveFailed");
            mManager.PauseMove += record("PauseMove");
            mManager.CancelMove += record("CancelMove");
            // onPhone looks for pushed files under this phone subfolder.
            mManager.SetMoblie(new AndroidMobile(Path.Combine(mFolder, "phone")));
            mManager.Start();
        }

        public void Dispose()
        {
            mManager.Stop();
            mManager.WaitingMove -= mHandlers[0];
            mManager.Moving -= mHandlers[1];
            mManager.MoveSucceeded -= mHandlers[2];
            mManager.MoveFailed -= mHandlers[3];
            mManager.PauseMove -= mHandlers[4];
            mManager.CancelMove -= mHandlers[5];
            // Recursive delete removes both the local source files and the phone copies.
            Directory.Delete(mFolder, true);
        }

        EventHandler<MusicTaskArgs> record(string eventName)
        {
            EventHandler<MusicTaskArgs> handler = (sender, e) =>
            {
                // The hook runs before the lock is taken and before Moving is recorded, so it can
                // call manager methods without holding mEvents.
                if (eventName == "Moving")
                {
                    mOnMoving(e.Task);
                }
                lock (mEvents)
                {
                    mLastSucceededCount = e.MoveSucceededCount;
                    mEvents.Add(eventName + ":" + e.Task.ID);
                    // Wakes any waitFor blocked on mEvents.
                    Monitor.PulseAll(mEvents);
                }
            };
            mHandlers.Add(handler);
            return handler;
        }

        void waitFor(params string[] events)
        {
            // One deadline across all wakeups, so a stream of unrelated events cannot stretch the
            // wait beyond ten seconds.
            DateTime deadline = DateTime.Now + sTimeout;
            lock (mEvents)
            {
                // Order of arrival does not matter: waitFor("MoveSucceeded:a", "MoveSucceeded:b")
                // returns once both strings are present.
                while (!events.All(mEvents.Contains))
                {
                    TimeSpan left = deadline - DateTime.Now;
                    // On timeout the message lists the events recorded so far.
                    Assert.True(left > TimeSpan.Zero, "timed out waiting for " + string.Join(", ", events) + "; got " + string.Join(", ", mEvents));
                    // Wait releases the lock so handlers can add entries meanwhile.
                    Monitor.Wait(mEvents, left);
                }
            }
        }

        List<string> eventsOf(string id)
        {
            lock (mEvents)
            {
                // The colon in the suffix keeps IDs apart: for ID "a", "Moving:a" yields "Moving",
                // but "Moving:ba" does not match.
                return mEvents.Where(e => e.EndsWith(":" + id)).Select(e => e.Split(':')[0]).ToList();
            }
        }

        NewTask newTask(string id, bool withFile = true)
        {
            // With withFile false nothing is written here, so a move of this task finds no source
            // file.
            string filePath = Path.Combine(mFolder, "local", id + ".mp3");
            if (withFile)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, id);
            }
            return new NewTask { ID = id, Name = id + ".mp3", FilePath = filePath };
        }

        void pauseWhenMoving(string movingId, params string[] pausedIds)
        {
            mOnMoving = task =>
            {
                if (task.ID == movingId)
                {
                    // Resetting the hook first makes it fire only once, on the first Moving of
                    // movingId.
                    mOnMoving = next => { };
                    foreach (string id in pausedIds)
                    {
                        // By this point movingId is already moving, while the other IDs may still
                        // be waiting.
                        mManager.PauseTask(id);
                    }
                }
            };
        }

        bool onPhone(string id)
        {
            // Expected destination: the music folder under sdcard in the phone folder, named by
            // the task ID.
            return File.Exists(Path.Combine(mFolder, "phone", "sdcard", "VelrinixMusic", id + ".mp3"));
        }

        [Fact]
        public void StartWithoutPhoneThrowsAndStaysStopped()
        {
            mManager.Stop();
            // Clearing the phone makes the next Start throw.
            mManager.SetMoblie(null);

            Assert.ThrowsAny<Exception>(() => mManager.Start());
            // Added while stopped, so the test expects no event and no copy for it.
            mManager.AddTask(newTask("dropped"));

            mManager.SetMoblie(new AndroidMobile(Path.Combine(mFolder, "phone")));
            mManager.Start();
            mManager.AddTask(newTask("later"));
            waitFor("MoveSucceeded:later");
            Assert.Empty(eventsOf("dropped"));
            Assert.False(onPhone("dropped"));
        }

        [Fact]
        public void TransferCopiesEachTaskOntoThePhone()
        {
            IMusicManager manager = MusicManager.GetInstance();
            manager.AddTask(newTask("a"));
            manager.AddTask(newTask("b"));

            waitFor("MoveSucceeded:a", "MoveSucceeded:b");
            Assert.Equal(new[] { "WaitingMove", "Moving", "MoveSucceeded" }, eventsOf("a"));
            Assert.Equal(new[] { "WaitingMove", "Moving", "MoveSucceeded" }, eventsOf("b"));
            Assert.True(onPhone("a") && onPhone("b"));
            Assert.Equal(2, mLastSucceededCount);
        }

        [Fact]
        public void MissingFileOrNonAndroidPhoneFails()
        {
            NewTask missing = newTask("missing", false);
            mManager.AddTask(missing);
            waitFor("MoveFailed:missing");
            Assert.Equal(NewTask.MoveAllStatus.MoveStatus_MoveFailed, missing.MoveStatus);
            Assert.False(string.IsNullOrEmpty(missing.ErrorInfo));

            // A plain Mobile is not Android, so the push cannot happen and the task should fail
            // with error text.
            mManager.SetMoblie(new Mobile());
            NewTask plain = newTask("plain");
            mManager.AddTask(plain);
            waitFor("MoveFailed:plain");
            Assert.False(string.IsNullOrEmpty(plain.ErrorInfo));
            Assert.False(onPhone("plain"));
        }

        [Fact]
        public void PauseSkipsAWaitingTaskButNotAMovingOne()
        {
            NewTask b = newTask("b");
            // When a starts moving, a and b are paused: a is not paused because it is moving, b is
            // paused while waiting, and c still goes through.
            pauseWhenMoving("a", "a", "b");
            mManager.AddTask(new List<NewTask> { newTask("a"), b, newTask("c") });

            waitFor("PauseMove:b", "MoveSucceeded:a", "MoveSucceeded:c");
            Assert.DoesNotContain("PauseMove", eventsOf("a"));
            Assert.Equal(NewTask.MoveAllStatus.MoveStatus_PauseMove, b.MoveStatus);
            Assert.False(onPhone("b"));
        }

        [Fact]
        public void ResumeCopiesPausedAndFailedTasks()
        {
            pauseWhenMoving("a", "b");
            // a has no file, so it fails; b is paused as soon as a starts moving.
            mManager.AddTask(new List<NewTask> { newTask("a", false), newTask("b") });
            waitFor("MoveFailed:a", "PauseMove:b");

            // Writes a's missing file now, so the resumed a can succeed.
            newTask("a");
            mManager.ResumeTask("a");
            mManager.ResumeTask("b");

            waitFor("MoveSucceeded:a", "MoveSucceeded:b");
            // A resumed task goes through the whole sequence again, starting from WaitingMove.
            Assert.Equal(new[] { "WaitingMove", "Moving", "MoveFailed", "WaitingMove", "Moving", "MoveSucceeded" }, eventsOf("a"));
            Assert.Equal(new[] { "WaitingMove", "PauseMove", "WaitingMove", "Moving", "MoveSucceeded" }, eventsOf("b"));
            Assert.True(onPhone("a") && onPhone("b"));
        }

        [Fact]
        public void RemoveTakesOnlyAListedTaskThatIsNotMoving()
        {
            bool[] removed = null;
            mOnMoving = task =>
            {
                if (task.ID == "a")
                {
                    // While a is moving, removing a gives false and "unknown" gives false, but "B"
                    // removes b, so IDs are matched without regard to case.
                    removed = new[] { mManager.RemoveTask("a"), mManager.RemoveTask("B"), mManager.RemoveTask("unknown") };
                }
            };
            mManager.AddTask(new List<NewTask> { newTask("a"), newTask("b"), newTask("c") });

            waitFor("MoveSucceeded:a", "MoveSucceeded:c");
            Assert.Equal(new[] { false, true, false }, removed);
            Assert.Equal(new[] { "WaitingMove", "CancelMove" }, eventsOf("b"));
            Assert.False(onPhone("b"));
        }

        [Fact]
        public void StopDropsListedTasksAndIgnoresNewOnes()
        {
            pauseWhenMoving("a", "b");
            mManager.AddTask(new List<NewTask> { newTask("a"), newTask("b") });
            waitFor("MoveSucceeded:a", "PauseMove:b");

            // Stop drops the listed paused b, so after the restart b can neither be removed nor
            // resumed.
            mManager.Stop();
            // Added while stopped, so it is ignored and never recorded.
            mManager.AddTask(newTask("ignored"));
            mManager.Start();

            Assert.False(mManager.RemoveTask("b"));
            mManager.ResumeTask("b");
            mManager.AddTask(newTask("c"));
            waitFor("MoveSucceeded:c");
            Assert.Equal(new[] { "WaitingMove", "PauseMove" }, eventsOf("b"));
            Assert.Empty(eventsOf("ignored"));
            Assert.False(onPhone("b") || onPhone("ignored"));
        }
    }
}
