using System;
using System.IO;

static partial class StringResolver {
    sealed partial class ResourceReader {
        Stream m_stream;
        Byte[] m_buffer;

        public ResourceReader(Stream stream) {
            this.m_stream = stream;
            this.m_buffer = new Byte[4];
        }
    }
}
