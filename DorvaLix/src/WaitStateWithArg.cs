using System;

namespace DorvaLix
{
    /// <summary>
    /// One step of the turn machine: a wait state and the arguments its handler in
    /// MainWindow.HandleWaitState reads as OtherArg1 onwards.
    /// </summary>
    public class WaitStateWithArg
    {
        private readonly object[] mArgs = new object[11];

        public Utility.WaitState CurrentState { get; }

        public WaitStateWithArg(Utility.WaitState aState, params object[] aArgs)
        {
            CurrentState = aState;
            if (aArgs != null)
            {
                Array.Copy(aArgs, mArgs, Math.Min(aArgs.Length, mArgs.Length));
            }
        }

        public object OtherArg1 { get => mArgs[0]; set => mArgs[0] = value; }
        public object OtherArg2 { get => mArgs[1]; set => mArgs[1] = value; }
        public object OtherArg3 { get => mArgs[2]; set => mArgs[2] = value; }
        public object OtherArg4 { get => mArgs[3]; set => mArgs[3] = value; }
        public object OtherArg5 { get => mArgs[4]; set => mArgs[4] = value; }
    }
}
