using System;
using System.IO;
using libmpv.Extensions;

public static class FileExtensions
{
    #region 扩展

    public static FileStream OpenRead(this string filename)
    {
        return new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, FileOptions.None);
    }

    public static FileStream OpenCreate(this string filename)
    {
        return new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read, 8192, FileOptions.None);
    }

    public static FileStream OpenAppend(this string filename)
    {
        return new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read, 8192, FileOptions.None);
    }

    #endregion

    public static byte[] ReadAllBytes(this string filename)
    {
        if (filename.IsNullOrEmpty()) {
            return null;
        }

        try {
            using (FileStream fs = OpenRead(filename)) {
                long count = fs.Length;

                if (count < 3) {
                    return null;
                }

                byte[] size = new byte[count];
                int now = 0;
                using (BinaryReader reader = new BinaryReader(fs)) {
                    int n;
                    do {
                        n = reader.Read(size, now, (int) count - now);
                        now += n;
                        if (now == count) {
                            count += 8192;
                            byte[] tmp = new byte[count];
                            Buffer.BlockCopy(size, 0, tmp, 0, now);
                            size = tmp;
                        }
                    } while (n != 0);
                }

                if (now != size.Length) {
                    byte[] result = new byte[now];
                    Buffer.BlockCopy(size, 0, result, 0, now);
                    size = result;
                }

                return size;
            }
        }
        catch {
        }

        return null;
    }
}
