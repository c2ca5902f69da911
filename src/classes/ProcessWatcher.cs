using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace bririZa.classes
{
    /// <summary>
    /// Watches which window is in the foreground and keeps the last one that belongs to another
    /// process, so that Copier can give it the focus back before typing.
    /// </summary>
    internal class ProcessWatcher
    {
        private IntPtr previousHandle = IntPtr.Zero;
        private readonly Timer timer;

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        public ProcessWatcher()
        {
            // Asks for the foreground window 4 times a second.
            this.timer = new Timer(Watch, null, 0, 250);
        }

        private void Watch(object? state)
        {
            IntPtr handle = GetForegroundWindow();
            if (handle == IntPtr.Zero)
                return;

            GetWindowThreadProcessId(handle, out uint processId);
            if (processId != Environment.ProcessId)
                this.previousHandle = handle;
        }

        public IntPtr GetPreviousHandle()
        {
            return this.previousHandle;
        }
    }
}
