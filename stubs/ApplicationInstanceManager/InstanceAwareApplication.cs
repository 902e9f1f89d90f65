// Stand-in for InstanceAwareApplication of the ApplicationInstanceManager library (not served by NuGet): a named mutex marks the first instance, a named pipe hands it the arguments of each later one.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace ApplicationInstanceManager
{
    /// <summary>What a later instance does once it has told the first one of its start.</summary>
    public enum AwarenessLevel
    {
        /// <summary>The later instance goes on running.</summary>
        NoShutdown
    }

    public class StartupNextInstanceEventArgs : EventArgs
    {
        public StartupNextInstanceEventArgs(string[] args)
        {
            Args = args;
        }

        public string[] Args { get; private set; }
    }

    /// <summary>
    /// An application that knows whether it is the first running instance of its id; the first one
    /// is told (OnStartupNextInstance) of every later start.
    /// </summary>
    public abstract class InstanceAwareApplication : Application
    {
        private const int ConnectTimeoutMilliseconds = 2000;
        private Mutex _firstInstanceMutex;
        private bool? _isFirstInstance;

        /// <summary>NoShutdown, the one level there is, keeps a later instance running.</summary>
        protected InstanceAwareApplication(AwarenessLevel awarenessLevel)
        {
        }

        /// <summary>The id that instances of the same application share.</summary>
        protected abstract string GenerateApplicationId();

        /// <summary>Null until startup has found out.</summary>
        public bool? IsFirstInstance
        {
            get { return _isFirstInstance; }
            private set
            {
                bool? oldValue = _isFirstInstance;
                _isFirstInstance = value;
                if (oldValue != value)
                    OnIsFirstInstanceChanged(oldValue, value);
            }
        }

        private string PipeName
        {
            get { return GenerateApplicationId() + "." + Environment.UserName; }
        }

        protected sealed override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            _firstInstanceMutex = new Mutex(true, PipeName, out createdNew);
            IsFirstInstance = createdNew;
            OnStartup(e, IsFirstInstance);
        }

        /// <summary>The first instance starts listening for later ones; a later one hands its arguments to the first.</summary>
        protected virtual void OnStartup(StartupEventArgs e, bool? isFirstInstance)
        {
            base.OnStartup(e);
            if (isFirstInstance == true)
            {
                Thread listener = new Thread(ListenForNextInstances) { IsBackground = true, Name = "InstanceAwareApplication" };
                listener.Start();
            }
            else
            {
                SendArgsToFirstInstance(e.Args);
            }
        }

        protected virtual void OnIsFirstInstanceChanged(bool? oldValue, bool? newValue)
        {
        }

        protected virtual void OnStartupNextInstance(StartupNextInstanceEventArgs e)
        {
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_firstInstanceMutex != null)
            {
                if (IsFirstInstance == true)
                    _firstInstanceMutex.ReleaseMutex();
                _firstInstanceMutex.Dispose();
                _firstInstanceMutex = null;
            }
            base.OnExit(e);
        }

        private void SendArgsToFirstInstance(string[] args)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    pipe.Connect(ConnectTimeoutMilliseconds);
                    BinaryWriter writer = new BinaryWriter(pipe);
                    writer.Write(args.Length);
                    foreach (string arg in args)
                        writer.Write(arg);
                    writer.Flush();
                }
            }
            catch (TimeoutException)
            {
                // The first instance is not listening (it is closing): nobody to tell.
            }
            catch (IOException)
            {
            }
        }

        private void ListenForNextInstances()
        {
            while (true)
            {
                string[] args;
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(PipeName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        BinaryReader reader = new BinaryReader(pipe);
                        args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                            args[i] = reader.ReadString();
                    }
                }
                catch (IOException)
                {
                    // A later instance that broke off mid-message: wait for the next one.
                    continue;
                }
                Dispatcher.BeginInvoke(new Action(() => OnStartupNextInstance(new StartupNextInstanceEventArgs(args))));
            }
        }
    }
}
