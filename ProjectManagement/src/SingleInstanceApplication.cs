using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Elvadex.ProjectManagement
{
    /// <summary>
    /// One running program per user: a named mutex marks the running instance, and a named pipe
    /// carries the arguments of a later start to it, where NewInstanceMessage raises them (a string[])
    /// on the UI thread.
    /// </summary>
    public static class SingleInstanceApplication
    {
        private static readonly string Name = "ProjectManagement-" + Environment.UserName;
        private static Mutex mutex;
        private static bool closed;

        public static event EventHandler<object> NewInstanceMessage;

        /// <summary>
        /// The first call takes the mutex when no instance runs yet.
        /// </summary>
        public static bool AlreadyExists
        {
            get
            {
                if (mutex == null)
                {
                    bool createdNew;
                    mutex = new Mutex(true, Name, out createdNew);
                    if (!createdNew)
                    {
                        mutex.Dispose();
                        mutex = null;
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Starts listening for later starts.
        /// </summary>
        public static void Initialize()
        {
            Thread listener = new Thread(Listen);
            listener.IsBackground = true;
            listener.Start();
        }

        public static void NotifyExistingInstance(string[] args)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", Name, PipeDirection.Out))
            {
                pipe.Connect(5000);
                using (BinaryWriter writer = new BinaryWriter(pipe))
                {
                    writer.Write(args.Length);
                    foreach (string arg in args)
                    {
                        writer.Write(arg);
                    }
                }
            }
        }

        public static void Close()
        {
            closed = true;
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
                mutex = null;
            }
        }

        private static void Listen()
        {
            while (!closed)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(Name, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    string[] args;
                    try
                    {
                        BinaryReader reader = new BinaryReader(pipe);
                        args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                        {
                            args[i] = reader.ReadString();
                        }
                    }
                    catch (IOException)
                    {
                        // A start that broke off while sending is ignored.
                        continue;
                    }
                    Application.Current?.Dispatcher.BeginInvoke(new Action(() => NewInstanceMessage?.Invoke(null, args)));
                }
            }
        }
    }
}
