/*
 * Keeps an integer counter in a shared file as ten zero-padded decimal digits so that several
 * handles can read it or take the next value. The constructor seeds a new or empty file. ReadVal
 * parses the number. ReadAndIncrementVal returns the number and writes back the value plus one
 * under a byte-range lock. Both methods reopen the file on each call and retry on IOException
 * every 100 ms.
 */
using System;
using System.Text;

namespace PrivaVia.FileHandling
{
    public class FileCounter
    {
        private string _LockFilename;
        /// <summary>
        /// UTF-16 little-endian without a byte order mark, so each digit takes two bytes and a
        /// stored value fills 20 bytes.
        /// </summary>
        private UnicodeEncoding uniEncoding = new UnicodeEncoding();

        public FileCounter(string LockFilename, int InitialValue)
        {
            _LockFilename = LockFilename;
            using (System.IO.FileStream f = new System.IO.FileStream(_LockFilename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
            {
                // Only an empty file is seeded, so an existing counter keeps its value when the
                // file is opened again.
                if (f.Length == 0)
                {
                    // For example, an initial value of 7 is stored as "0000000007".
                    string D = InitialValue.ToString("0000000000");
                    f.Write(uniEncoding.GetBytes(D), 0, uniEncoding.GetByteCount(D));
                }
            }
        }

        public FileCounter(string LockFilename)
            : this(LockFilename, 0)
        { }


        public int ReadVal()
        {
            using (System.IO.FileStream f = new System.IO.FileStream(_LockFilename, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
            {
                // The buffer is sized to the whole file when it is opened, so all of the stored
                // text is parsed.
                byte[] b = new byte[f.Length];
                int i = -1;
                int trials = 0;
                while (i == -1)
                {
                    try
                    {
                        f.Seek(0, System.IO.SeekOrigin.Begin);
                        f.Read(b, 0, (int)f.Length);
                        string s = new string(uniEncoding.GetChars(b, 0, b.Length));
                        i = int.Parse(s);
                    }
                    catch (System.IO.IOException e)
                    {
                        trials++;
                        // The call gives up after the 101st failure, which is about ten seconds of
                        // waiting.
                        if (trials > 100) throw new Exception("Unable to get access to file '" + _LockFilename + "'. e=" + e.ToString());
                        System.Threading.Thread.Sleep(100);
                    }
                }
                return i;
            }
        }


        public int ReadAndIncrementVal()
        {
            using (System.IO.FileStream f = new System.IO.FileStream(_LockFilename, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite))
            {
                byte[] b = new byte[f.Length];
                int i = -1;
                int trials = 0;
                while (i == -1)
                {
                    try
                    {
                        // Lock throws IOException while another handle holds this range, and the
                        // catch below retries.
                        f.Lock(0, 10);
                        f.Seek(0, System.IO.SeekOrigin.Begin);
                        f.Read(b, 0, (int)f.Length);
                        string s = new string(uniEncoding.GetChars(b, 0, b.Length));
                        i = int.Parse(s);
                        // Rewinding makes the ten new digits overwrite the old ones in place; for
                        // example, 0000000041 becomes 0000000042 and 41 is returned.
                        f.Seek(0, System.IO.SeekOrigin.Begin);
                        string D = (i + 1).ToString("0000000000");
                        f.Write(uniEncoding.GetBytes(D), 0, uniEncoding.GetByteCount(D));
                        f.Flush();
                        f.Unlock(0, 10);
                    }
                    catch (System.IO.IOException e)
                    {
                        trials++;
                        if (trials > 100) throw new Exception("Unable to get access to file '" + _LockFilename + "'. e=" + e.ToString());
                        System.Threading.Thread.Sleep(100);
                    }
                }
                return i;
            }
        }
    }
}
