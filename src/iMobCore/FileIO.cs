/*
 * Reads or writes a whole file asynchronously. A read copies the file stream into a MemoryStream
 * and returns its array, and a write creates the file, or truncates an existing one, before
 * writing every byte.
 */
using System.IO;
using System.Threading.Tasks;

namespace iMobCore
{
    /// <summary>
    /// Asynchronous whole-file reads and writes (netstandard2.0 has no File.ReadAllBytesAsync).
    /// </summary>
    public static class FileIO
    {
        public static async Task<byte[]> ReadAllBytesAsync(string path)
        {
            using (var file = File.OpenRead(path))
            using (var memory = new MemoryStream())
            {
                await file.CopyToAsync(memory);
                return memory.ToArray();
            }
        }

        public static async Task WriteAllBytesAsync(string path, byte[] bytes)
        {
            using (var file = File.Create(path))
            {
                await file.WriteAsync(bytes, 0, bytes.Length);
            }
        }
    }
}
