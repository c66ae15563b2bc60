// A plain stand-in for the gaze-mouse helper program (EyeMoTMouse.exe / EyeMoTMouse_Wpf.exe) and
// its eye tracker, written for this project from its callers (Exe_Awake, EP_ExeAwake and
// EP_PositionManager). It does not move the mouse by gaze.
//
// The tracker is tracker.txt beside the program. No file: no tracker is connected. Its first line
// is the tracker's name; each further line is one sample: left eye x y z, right eye x y z (mm),
// optionally followed by head position x y z (mm) and head rotation x y z (radians). A side
// written as "- - -" is not seen and is sent as Invalid with zeros. Blank lines are skipped.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

class Program
{
    // The callers start it by a Windows path ("...\\EyeMoTMouse\\EyeMoTMouse.exe"); read that way on
    // Linux, the backslashes are no separators, so the folder is taken from the path made plain.
    static readonly string TrackerPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location.Replace('\\', '/'))), "tracker.txt");
    static readonly Stopwatch Clock = Stopwatch.StartNew();
    static readonly object WriteLock = new object();

    static bool positionOn;     // changed and read under WriteLock
    static string lastEye = "0@Invalid@0@0@0@Invalid@0@0@0";  // EyePos fields after the kind
    static int linesRead = 1;   // tracker.txt lines used so far; line 0 is the name
    static int pendingLength = -1;  // length of tracker.txt when its unfinished last line was first seen
    static long pendingSince;

    static int Main(string[] args)
    {
        double rate;
        if (args.Length == 0 || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out rate) || rate <= 0)
        {
            rate = 30;
        }

        WriteLine("StartUp");
        WriteName();

        Thread sender = new Thread(() => SendLoop(1000.0 / rate));
        sender.IsBackground = true;
        sender.Start();

        // One command a line; a line that is no command is logged and ignored.
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            if (!RunCommand(line.Trim()))
            {
                return 0;
            }
        }
        // stdin closed: the player has gone.
        return 0;
    }

    static bool RunCommand(string command)
    {
        Console.Error.WriteLine("helper: " + command);
        switch (command)
        {
            case "mouse_on":
                WriteLine("0");
                break;
            case "mouse_off":
                WriteLine("1");
                break;
            case "PosZ":
                lock (WriteLock)
                {
                    WriteLine("PosZ@" + lastEye);
                }
                break;
            case "EyeTracker_Name":
                WriteName();
                break;
            case "PositionStart":
                lock (WriteLock)
                {
                    positionOn = true;
                }
                break;
            case "PositionEnd":
                lock (WriteLock)
                {
                    positionOn = false;
                }
                break;
            case "exit":
                return false;
        }
        return true;
    }

    static void WriteLine(string line)
    {
        lock (WriteLock)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }
    }

    static void WriteName()
    {
        string text = ReadTracker();
        if (text == null)
        {
            return;
        }
        WriteLine("Tobii_" + text.Split('\n')[0].Trim());
    }

    static void SendLoop(double periodMs)
    {
        double next = Clock.Elapsed.TotalMilliseconds;
        while (true)
        {
            bool sent = false;
            bool waiting = false;
            lock (WriteLock)
            {
                if (positionOn)
                {
                    string line = NextSampleLine();
                    if (line == null)
                    {
                        waiting = true;
                    }
                    else
                    {
                        sent = SendSample(line);
                    }
                }
                else
                {
                    waiting = true;
                }
            }

            double now = Clock.Elapsed.TotalMilliseconds;
            if (waiting)
            {
                Thread.Sleep(10);
                next = Clock.Elapsed.TotalMilliseconds;
            }
            else if (sent)
            {
                next += periodMs;
                if (next > now)
                {
                    Thread.Sleep((int)(next - now));
                }
                else
                {
                    next = now;
                }
            }
        }
    }

    // The next non-blank sample line of tracker.txt, or null when there is none yet. A last line
    // without a line break is used once the file has stayed the same length for half a second.
    static string NextSampleLine()
    {
        string text = ReadTracker();
        if (text == null)
        {
            return null;
        }
        string[] lines = text.Split('\n');
        while (linesRead < lines.Length)
        {
            string line = lines[linesRead].Trim();
            if (linesRead == lines.Length - 1)
            {
                if (text.Length != pendingLength)
                {
                    pendingLength = text.Length;
                    pendingSince = Clock.ElapsedMilliseconds;
                }
                if (line.Length == 0 || Clock.ElapsedMilliseconds - pendingSince < 500)
                {
                    return null;
                }
            }
            linesRead++;
            if (line.Length > 0)
            {
                return line;
            }
        }
        return null;
    }

    static string ReadTracker()
    {
        try
        {
            using (FileStream stream = new FileStream(TrackerPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
        catch (IOException)
        {
            return null;
        }
    }

    // Called under WriteLock. Returns false when the line is not a sample.
    static bool SendSample(string line)
    {
        string[] v = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        string[] sides = new string[v.Length / 3];
        for (int i = 0; i < sides.Length; i++)
        {
            sides[i] = Side(v, i * 3);
        }
        if ((v.Length != 6 && v.Length != 12) || Array.IndexOf(sides, null) >= 0)
        {
            Console.Error.WriteLine("helper: skipped tracker line " + linesRead + ": " + line);
            return false;
        }

        string time = Clock.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture);
        lastEye = time + "@" + sides[0] + "@" + sides[1];
        string sample = "EyeMoTMouse@EyePos@" + lastEye;
        if (v.Length == 12)
        {
            sample += "#EyeMoTMouse@HeadPos@" + time + "@" + sides[2];
            string rot = sides[3];
            string valid = rot.Substring(0, rot.IndexOf('@'));
            sample += "#EyeMoTMouse@HeadRot@" + time + "@" + valid + "@" + valid + "@" + rot;
        }
        WriteLine(sample);
        return true;
    }

    // "Valid@x@y@z" for three numbers, "Invalid@0@0@0" for "- - -", null otherwise.
    static string Side(string[] v, int start)
    {
        if (v[start] == "-" && v[start + 1] == "-" && v[start + 2] == "-")
        {
            return "Invalid@0@0@0";
        }
        string side = "Valid";
        for (int i = start; i < start + 3; i++)
        {
            double d;
            if (!double.TryParse(v[i], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return null;
            }
            side += "@" + d.ToString(CultureInfo.InvariantCulture);
        }
        return side;
    }
}
