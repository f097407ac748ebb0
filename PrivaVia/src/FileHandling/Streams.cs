using System;
using System.IO;

namespace PrivaVia.FileHandling
{
    /// <summary>
    /// Static util class for simplifying working with streams.
    /// </summary>
    public class Streams
    {
        /// <summary>
        /// Reads the data contained in a stream to a byte array
        /// </summary>
        public static byte[] ReadToByteArray(Stream stream, long initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                // Zero or negative lengths, such as a non-seekable stream's unknown size passed by
                // a caller, fall back to a 32768-byte starting buffer.
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    // A full buffer does not prove the stream ended, so one extra byte is probed
                    // instead of issuing a zero-length Read.
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    // The probed byte goes at index read, the first free slot after the old
                    // contents.
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }

        /// <summary>
        /// Reads the data in a file to a byte array
        /// </summary>
        /// <param name="filePath">The path to the file</param>
        /// <returns>the data of the file as a byte array</returns>
        public static byte[] ReadToByteArray(string filePath)
        {
            // The stream is opened without a using block, so it is closed only when reading
            // succeeds.
            Stream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // The file length is used as the initial size, so normally no resize happens; an empty
            // file falls back to the 32K default.
            byte[] bytes = ReadToByteArray(fs, fs.Length);
            fs.Close();
            return bytes;
        }


        /// <summary>
        /// Opens a file for reading, reads all the bytes from it and closes it again.
        /// </summary>
        /// <param name="path">A file to read</param>
        /// <param name="share">Whether other programs are allowed to interact with the file while you're using it.</param>
        public static byte[] ReadToByteArray(string path, FileShare share)
        {
            using (FileStream fs = File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, share))
            {
                // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue
                // bytes.
                int fileSize = Convert.ToInt32(fs.Length);
                byte[] result = new byte[fileSize];
                // The single Read call's return value is not checked, so the array is assumed to
                // be filled in one call.
                fs.Read(result, 0, fileSize);
                return result;
            }
        }
    }
}
