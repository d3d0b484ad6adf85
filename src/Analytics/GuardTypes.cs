using System;
using System.IO;

// The obfuscator's helper types that StringResolver and EnumerableHolder name.
[Flags]
enum GuardFlags {
    None = 0,
    CallerIsAPredefinedMethod = 1,
    CallerIsNotInterned = 2,
    CallerIsNotBlessed = 4
}

static class CallerGuard {
    public static Int64 Now() {
        return DateTime.UtcNow.Ticks;
    }
}

abstract class SequenceBase<T> {
}

interface IHandleFactory {
    IGenericEnumerable<Int32> GetEnumerator();
}

interface IGenericEnumerable<T> : IRefreshable {
    T GetCurrent();
}

interface IRefreshable {
    void Refresh();
}

interface IHandle {
    Boolean IsReady();
}

static partial class EnumerableHolder {
    internal sealed partial class ThreadEnumerable {
        public IGenericEnumerable<Int32> GetEnumerator() {
            if (this.m_state == -2 && this.m_threadId == System.Threading.Thread.CurrentThread.ManagedThreadId) {
                this.m_state = 0;
                this.m_input = this.Input;
                return this;
            }
            return new ThreadEnumerable(0) { m_input = this.Input };
        }

        // Yields the four bytes of the input, lowest first.
        public Boolean IsReady() {
            if (this.m_state < 0 || this.m_state >= 4) {
                return false;
            }
            this.m_current = (this.m_input >> (this.m_state * 8)) & 0xFF;
            this.m_state++;
            return true;
        }

        public Int32 GetCurrent() {
            return this.m_current;
        }

        public void Refresh() {
            this.m_state = -1;
        }
    }
}

static partial class StringResolver {
    sealed partial class ResourceReader {
        public Int16 ReadInt16() {
            return (Int16)(this.ReadByte() | this.ReadByte() << 8);
        }

        public Int32 ReadInt32() {
            this.Fill(this.m_buffer, 4);
            return this.m_buffer[0] | this.m_buffer[1] << 8 | this.m_buffer[2] << 16 | this.m_buffer[3] << 24;
        }

        public Byte[] ReadBytes(Int32 count) {
            var result = new Byte[count];
            this.Fill(result, count);
            return result;
        }

        public Stream GetStream() {
            return this.m_stream;
        }

        public void Close() {
            this.m_stream.Dispose();
        }

        Int32 ReadByte() {
            var value = this.m_stream.ReadByte();
            if (value < 0) {
                throw new EndOfStreamException();
            }
            return value;
        }

        void Fill(Byte[] buffer, Int32 count) {
            this.m_stream.ReadExactly(buffer, 0, count);
        }
    }
}
