using System;
using System.Diagnostics;
using System.Threading;

static partial class EnumerableHolder {
    internal sealed partial class ThreadEnumerable : SequenceBase<Int32>, IHandleFactory, IGenericEnumerable<Int32>, IRefreshable, IHandle {
        Int32 m_state;
        Int32 m_current;
        Int32 m_threadId;
        Int32 m_input;
        public Int32 Input;

        [DebuggerHidden]
        public ThreadEnumerable(Int32 state) {
            this.m_state = state;
            this.m_threadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
