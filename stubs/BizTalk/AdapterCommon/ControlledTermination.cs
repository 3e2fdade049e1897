// Stand-in for the BizTalk Server SDK's ControlledTermination (Microsoft.Samples.BizTalk.Adapter.Common):
// work Enters and Leaves; Terminate refuses new work and waits until the work inside has left.
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Samples.BizTalk.Adapter.Common
{
    public class ControlledTermination
    {
        /// <summary>
        /// The threads inside. A caller may Leave after a refused Enter, so only a thread that
        /// entered counts.
        /// </summary>
        private readonly List<Thread> _inside = new List<Thread>();
        private bool _terminateCalled;

        public bool TerminateCalled
        {
            get
            {
                lock (_inside)
                {
                    return _terminateCalled;
                }
            }
        }

        public bool Enter()
        {
            lock (_inside)
            {
                if (_terminateCalled)
                {
                    return false;
                }
                _inside.Add(Thread.CurrentThread);
                return true;
            }
        }

        public void Leave()
        {
            lock (_inside)
            {
                _inside.Remove(Thread.CurrentThread);
                Monitor.PulseAll(_inside);
            }
        }

        public void Terminate()
        {
            lock (_inside)
            {
                _terminateCalled = true;
                while (_inside.Count > 0)
                {
                    Monitor.Wait(_inside);
                }
            }
        }
    }
}
