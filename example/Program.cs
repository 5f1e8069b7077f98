/*
 * Copies each FILE onto the phone stand-in whose storage is PHONE_FOLDER, printing every event.
 * Usage: dotnet run --project example -- PHONE_FOLDER FILE...
 */
using System;
using System.IO;
using System.Threading;
using InstallerManagerUtils;
using MobileUtil2;
using Tools;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: PHONE_FOLDER FILE...");
    return 1;
}

// GetInstance hands out a shared manager; the tests get the same instance.
IMusicManager manager = MusicManager.GetInstance();
int finishedCount = 0;

// Only handlers built with finishes true count toward ending the wait loop below.
EventHandler<MusicTaskArgs> print(string eventName, bool finishes)
{
    return (sender, e) =>
    {
        Console.WriteLine(eventName + ": " + e.Task.Name + " status=" + e.Task.MoveStatus
            + " error=" + e.Task.ErrorInfo + " succeeded=" + e.MoveSucceededCount);
        if (finishes)
        {
            // The atomic increment pairs with the Volatile.Read in the wait loop.
            Interlocked.Increment(ref finishedCount);
        }
    };
}

manager.WaitingMove += print("WaitingMove", false);
manager.Moving += print("Moving", false);
manager.MoveSucceeded += print("MoveSucceeded", true);
manager.MoveFailed += print("MoveFailed", true);
manager.PauseMove += print("PauseMove", false);
manager.CancelMove += print("CancelMove", false);

// The phone must be set before Start; the tests show Start throws when there is none.
manager.SetMoblie(new AndroidMobile(args[0]));
manager.Start();
for (int i = 1; i < args.Length; i++)
{
    manager.AddTask(new NewTask { ID = Guid.NewGuid().ToString(), Name = Path.GetFileName(args[i]), FilePath = args[i] });
}

// Waits for one success or failure per file: with three arguments, two files, so the loop ends at
// a count of 2.
while (Volatile.Read(ref finishedCount) < args.Length - 1)
{
    Thread.Sleep(50);
}

manager.Stop();
return 0;
