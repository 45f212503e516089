/*
 * Writes a whole byte array to a stream, from offset zero through its full length, in one Write
 * call.
 */
namespace Ixrodor {
    using System.IO;

    public static class Utility {
        public static void WriteBytes(Stream stream, byte[] bytes) {
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
