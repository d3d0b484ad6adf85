using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

static partial class StringResolver {
    static private GuardFlags s_flags;
    static private Int32 s_key;
    static private Int32 s_seed;
    static private Byte[] s_publicKeyToken;
    static private ResourceReader s_reader;
    static private Int32 s_status;
    static private Byte[] s_sharedKey;
    static private ConcurrentDictionary<Int32, String> s_map;
    static private Int16 s_keyLength;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver() {
        var seed = 129049641;
        var mask = 264315567 - seed;
        s_map = new ConcurrentDictionary<Int32, String>();
        var skip = 2;
        var frames = new StackTrace(skip, false);
        skip -= 2;
        var frame = frames.GetFrame(skip);
        var index = skip;
        if (frame == null) {
            frames = new StackTrace();
            index = 1;
            frame = frames.GetFrame(index);
        }
        var hash = -~~-~-~-~((seed ^ -111031010) + mask) ^ ~-~-(-~~-~(seed + -307987338 - mask));
        var method = frame != null ? frame.GetMethod() : null;
        if (frame != null) {
            hash ^= ~-(-~~-(-~~-~(-319085151 - seed ^ mask)));
        }
        var type = method != null ? method.DeclaringType : null;
        if (type == typeof(RuntimeMethodHandle)) {
            hash ^= (seed ^ 262219140) - mask + skip;
            s_flags = GuardFlags.CallerIsAPredefinedMethod | s_flags;
        }
        else if (type == null) {
            if (IsHostedByDelegate(frames, index)) {
                hash ^= -~~-~-~-~(-264339606 + seed + mask) - skip;
                s_flags = GuardFlags.CallerIsNotInterned | s_flags;
            }
            else {
                hash ^= ~-(-~~-~-~-~(-6179351 - seed ^ mask));
                s_flags |= GuardFlags.CallerIsNotBlessed;
            }
        }
        else {
            hash ^= -~-~-~-~~-~((seed ^ -262240335) + mask) - skip;
            s_flags |= GuardFlags.CallerIsNotInterned;
        }
        s_seed = hash + s_seed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static String Decode(Int32 token) {
        if (s_map.TryGetValue(token, out var result)) {
            return result;
        }
        return NonCachedMethod(token, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static private String NonCachedMethod(Int32 token, Boolean mayIntern) {
        var seed = 1779608399;
        var mask = seed ^ 961724640;
        Int32 hash = 0;
        Int32 length = 0;
        Int32 flags = 0;
        Int32 status = 0;
        Int32 expected = 0;
        Int32 check = 0;
        Byte[] key = null;
        Byte[] payload = null;
        Byte[] publicKeyToken = null;
        String result;
        var redirected = false;

        while (true) {
            if (redirected && s_map.TryGetValue(token, out result)) {
                return result;
            }
            redirected = false;
            lock (s_map) {
                if (s_reader == null) {
                    var assembly = Assembly.GetExecutingAssembly();
                    s_status |= seed + -381267230 - mask;
                    var builder = new StringBuilder();
                    var part = 919953314 - seed + mask;
                    builder.Append((Char)part).Append((Char)(part >> 16));
                    part = (424747259 ^ seed) - mask;
                    builder.Append((Char)part).Append((Char)(part >> 16));
                    part = 919756708 - seed + mask;
                    builder.Append((Char)(part >> 16)).Append((Char)part);
                    part = seed + 154525798 - mask;
                    builder.Append((Char)part).Append((Char)(part >> 16));
                    part = seed ^ 425255139 ^ mask;
                    builder.Append((Char)(part >> 16)).Append((Char)part);
                    part = 154263648 + seed - mask;
                    builder.Append((Char)(part >> 16)).Append((Char)part);
                    var resource = assembly.GetManifestResourceStream(builder.ToString());
                    var skip = 2;
                    var frames = new StackTrace(skip, false);
                    s_status ^= 382884070 - seed + mask | skip;
                    skip -= 2;
                    var frame = frames.GetFrame(skip);
                    var index = skip;
                    if (frame == null) {
                        frames = new StackTrace();
                        index = 1;
                        frame = frames.GetFrame(index);
                    }
                    var method = frame != null ? frame.GetMethod() : null;
                    s_status ^= skip + (seed + -382877472 - mask);
                    var type = method != null ? method.DeclaringType : null;
                    if (frame == null) {
                        s_status ^= 383096915 - seed + mask;
                    }
                    var suspicious = type == typeof(RuntimeMethodHandle);
                    s_status ^= -382877760 + seed ^ mask;
                    if (!suspicious) {
                        suspicious = type == null;
                        if (suspicious) {
                            if (IsHostedByDelegate(frames, index)) {
                                suspicious = false;
                            }
                            else {
                                s_status ^= (seed ^ 961638157) - mask;
                            }
                        }
                    }
                    if (suspicious == (frames != null)) {
                        s_status ^= 32;
                    }
                    s_status ^= -382875782 + seed ^ mask | skip + 1;
                    s_reader = new ResourceReader(resource);
                    var keyLength = (Int16)(s_reader.ReadInt16() ^ (Int16)~-~-(-~~-~((seed ^ 961737781) - mask)));
                    if (keyLength == 0) {
                        s_keyLength = (Int16)(s_reader.ReadInt16() ^ (Int16)~-~-(-~~-~(382902935 - seed + mask)));
                    }
                    else {
                        s_sharedKey = s_reader.ReadBytes(keyLength);
                    }
                    s_publicKeyToken = GetPublicKeyToken(GetAssemblyName(assembly));
                    var value = s_seed;
                    s_seed = 0;
                    value ^= (seed ^ -184076233) - mask;
                    var timestamp = CallerGuard.Now();
                    value ^= (Int32)timestamp;
                    value ^= -939391030 - seed ^ mask;
                    var mixed = value;
                    var carry = 0;
                    IGenericEnumerable<Int32> sequence = new EnumerableHolder.ThreadEnumerable((seed ^ 961724642) - mask) { Input = mixed }.GetEnumerator();
                    try {
                        while (((IHandle)sequence).IsReady()) {
                            var current = sequence.GetCurrent();
                            mixed ^= carry - current << 2;
                            carry += mixed >> 3;
                        }
                    }
                    finally {
                        if (sequence != null) {
                            sequence.Refresh();
                        }
                    }
                    var product = mixed * (-1118623151 - seed ^ mask) % ((1056248531 ^ seed) - mask);
                    value ^= -~~-(-~-~~(-1966074396 + seed + mask));
                    var offset = product - (-1940617939 + seed ^ mask) ^ 1412516141 - seed - mask;
                    value += offset;
                    s_key = value;
                    s_status = s_status & (seed ^ 917323666 ^ mask) ^ -1118621310 - seed - mask;
                    if (((Int32)s_flags & ~-(-~~-~-~(1118628083 + seed ^ mask))) == 0) {
                        s_status = (seed ^ -959255740) + mask;
                    }
                    hash = value;
                }
                else {
                    hash = s_key;
                }
                if (s_status == -1118584136 - seed - mask) {
                    var chars = new Char[3];
                    chars[0] = (Char)((seed ^ -961724442) + mask);
                    chars[1] = '0';
                    chars[2] = (Char)(-1118628010 - seed - mask);
                    return new String(chars);
                }
                var position = token ^ seed + 518783421 + mask ^ hash;
                position ^= -36076998 - seed - mask;
                s_reader.GetStream().Position = position;
                if (s_sharedKey != null) {
                    key = s_sharedKey;
                }
                else {
                    var keySize = s_keyLength == -1 ? (Int16)(s_reader.ReadInt16() ^ (1118648528 + seed ^ mask) ^ position) : s_keyLength;
                    if (keySize == 0) {
                        key = null;
                    }
                    else {
                        key = s_reader.ReadBytes(keySize);
                        for (var i = 0; i != key.Length; i++) {
                            key[i] ^= (Byte)(s_key >> ((i & 3) << 3));
                        }
                    }
                }
                length = s_reader.ReadInt32() ^ position ^ -~~-(-~-~~((-907074538 ^ seed) - mask)) ^ hash;
                if (length == (1118628098 + seed ^ mask)) {
                    var target = s_reader.ReadBytes(4);
                    token = (seed ^ 907074535) + mask ^ hash;
                    token = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -token;
                    redirected = true;
                }
                else {
                    status = s_status;
                    expected = seed + -381274150 ^ mask;
                    check = status - 12;
                    flags = length;
                    length &= (seed ^ 156418273) - mask;
                    payload = s_reader.ReadBytes(length);
                    publicKeyToken = s_publicKeyToken;
                }
            }
            if (!redirected) {
                break;
            }
        }

        var isChars = (flags & -1028855550 + seed + mask) != 0;
        var isCompressed = (flags & (424853728 ^ seed ^ mask)) != 0;
        var isTransient = (flags & seed + -2102597374 + mask) != 0;
        var data = payload;
        var salt = key[1];
        var count = data.Length;
        var last = (Byte)(11 + count ^ salt + 7);
        var state = (key[0] | (UInt32)key[2] << 8) + ((UInt32)last << 3);
        var pos = 0;
        UInt16 bits = 0;
        while (pos < count) {
            if ((pos & 1) == 0) {
                state = state * (UInt32)(-1118414085 - seed - mask) + (UInt32)(963927587 ^ seed ^ mask);
                bits = (UInt16)(state >> 16);
            }
            var next = (Byte)bits;
            bits >>= 8;
            var current = data[pos];
            data[pos] = (Byte)(current ^ salt ^ last + 3 ^ next);
            pos++;
            last = current;
        }
        if ((publicKeyToken != null) != (expected != status)) {
            for (var i = 0; i < length; i++) {
                var rot = publicKeyToken[i & 7];
                rot = (Byte)(rot << 3 | rot >> 5);
                data[i] = (Byte)(data[i] ^ rot);
            }
        }
        Int32 size;
        Byte[] plain;
        if (!isCompressed) {
            size = length;
            plain = data;
        }
        else {
            size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new Byte[size];
            Decompress(data, 4, plain);
        }
        if (isChars && check == expected - 12) {
            var block = new Char[size];
            for (var i = 0; i < size; i++) {
                block[i] = (Char)plain[i];
            }
            result = new String(block);
        }
        else {
            result = Encoding.Unicode.GetString(plain, 0, plain.Length);
        }
        check += -1118627971 - seed - mask + (3 & check) << 5;
        if (check != expected - 12 + ((-961724513 ^ seed) + mask + (expected - 12 & 3) << 5)) {
            var number = token + length ^ (-381979000 + seed ^ mask) ^ check & (seed ^ 961731571) - mask;
            var builder = new StringBuilder();
            var format = -1118628026 - seed ^ mask;
            builder.Append((Char)(Byte)format);
            result = number.ToString(builder.ToString());
        }
        if (!isTransient & mayIntern) {
            result = String.Intern(result);
            s_map[token] = result;
            if (s_map.Count == (seed ^ 961731554) - mask) {
                lock (s_map) {
                    s_reader.Close();
                    s_reader = null;
                    s_sharedKey = null;
                    s_publicKeyToken = null;
                }
            }
        }
        return result;
    }

    static private Byte[] GetPublicKeyToken(AssemblyName assemblyName) {
        var result = assemblyName.GetPublicKeyToken();
        if (result != null && result.Length == 0) {
            result = null;
        }
        return result;
    }

    static private AssemblyName GetAssemblyName(Assembly assembly) {
        try {
            return assembly.GetName();
        }
        catch {
            return new AssemblyName(assembly.FullName);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static private Boolean IsHostedByDelegate(StackTrace frames, Int32 index) {
        var frame = frames.GetFrame(index = index + 1);
        var target = frame?.GetMethod()?.DeclaringType?.Assembly;
        if (target != null) {
            var assemblyName = GetAssemblyName(target);
            var publicKey = GetPublicKeyToken(assemblyName);
            if (publicKey != null && publicKey.Length == 8 && publicKey[0] == 0xB7 && publicKey[7] == 0x89) {
                return true;
            }
        }
        while ((frame = frames.GetFrame(index = index + 1)) != null) {
            target = frame.GetMethod()?.DeclaringType?.Assembly;
            if (target != null && target == typeof(StringResolver).Assembly) {
                return true;
            }
        }
        return false;
    }

    static private void Decompress(Byte[] from, Int32 offsetFrom, Byte[] to) {
        Int32 i, j, lastPosition, count, bitsBuffer, mask;
        Boolean swap;
        i = j = 0;
        bitsBuffer = 128;
        mask = to.Length;
        while (i < mask) {
            bitsBuffer <<= 1;
            if (bitsBuffer == 256) {
                bitsBuffer = 1;
                j = from[offsetFrom++];
            }
            swap = (j & bitsBuffer) != 0;
            if (swap) {
                count = (from[offsetFrom] >> 2) + 3;
                lastPosition = ((from[offsetFrom] << 8) | from[offsetFrom + 1]) & 0x3FF;
                offsetFrom += 2;
                var seek = i - lastPosition;
                if (seek < 0) {
                    break;
                }
                while (--count >= 0 && i < mask) {
                    to[i++] = to[seek++];
                }
            }
            else {
                to[i++] = from[offsetFrom++];
            }
        }
    }
}
