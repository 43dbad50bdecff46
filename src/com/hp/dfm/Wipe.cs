/*
 * Removes a file so that its former contents (such as a password) cannot be read back from the
 * disk blocks: the bytes are overwritten several times before the file is deleted.
 */
using System.IO;
using System.Security.Cryptography;

namespace com.hp.dfm
    {
    public static class Wipe
        {
        /// <summary>
        /// Overwrites every byte of the file with random data iPasses times, then deletes it.
        /// </summary>
        public static void WipeFile(string sPath, int iPasses)
            {
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                byte[] abBuffer = new byte[fs.Length];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    {
                    for (int i = 0; i < iPasses; i++)
                        {
                        rng.GetBytes(abBuffer);
                        fs.Position = 0;
                        fs.Write(abBuffer, 0, abBuffer.Length);
                        fs.Flush(true);
                        }
                    }
                }
            File.Delete(sPath);
            }
        }
    }
