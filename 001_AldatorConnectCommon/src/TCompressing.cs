/*
 * Moves GZip data between byte arrays, streams and files. The public UnZip methods wrap their
 * input in a stream and pass it to the private UnZip, which decompresses into a file through
 * StreamToFile in 1 KB chunks. UnZipStream instead returns the decompressing stream for the caller
 * to read. UnzipToByteArray turns any failure into a capped alert and a null result. Zip logs or
 * alerts on most failures but rethrows IOException, and the UnZip methods let every exception
 * reach the caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using Aldator.Common;

namespace Aldator.Connect.Common
{
    public class TCompressing
    {
        public static byte[] UnzipToByteArray(byte[] compressedData)
        {
            byte[] byteUncompressedData = null;
            try
            {
                GZipStream gZipStream = new GZipStream(new MemoryStream(
                    compressedData, 0, compressedData.Length), CompressionMode.Decompress);

                using (MemoryStream outBytes = new MemoryStream())
                {
                    byte[] bytes = new byte[1024];
                    int count;
                    // Reads until Read returns 0. The final zero-length Write is harmless, and
                    // partial reads are handled because only count bytes are written each time.
                    do
                    {
                        count = gZipStream.Read(bytes, 0, 1024);
                        outBytes.Write(bytes, 0, count);

                    } while (count > 0);

                    byteUncompressedData = outBytes.ToArray();
                }
            }
            catch (Exception ex)
            {
                // The alert is sent at most twice for this code over the process's life; the
                // method then returns null. This includes a null compressedData, which throws
                // inside the try.
                AlertHandler.SendAlert(5759, "A problem occurred unzipping a GZip byte[] array", ex, 2); 
            }

            return byteUncompressedData;
        }

        public static void UnZip(string aFileLocation, byte[] fileBytes)
        {
            // By the time this using ends, the GZipStream in the private UnZip has already closed
            // the MemoryStream.
            using (MemoryStream input = new MemoryStream(fileBytes, 0, fileBytes.Length))
            {
                UnZip(aFileLocation, input);
            }
        }

        public static Stream UnZipStream(Stream aInput)
        {
            // The caller owns the returned stream, and disposing it also closes aInput.
            return new GZipStream(aInput, CompressionMode.Decompress);
            
        }
        private static void UnZip(string aFileLocation, Stream aStream)
        {
            // Disposing the GZipStream also closes aStream, which is how the file opened in
            // UnZip(string, string) gets closed.
            using (GZipStream zipStream = new GZipStream(aStream, CompressionMode.Decompress))
            {
                StreamToFile(aFileLocation, zipStream);
            }
        }

        public static void StreamToFile(string aFileLocation, Stream zipStream)
        {
            // FileMode.Create replaces any existing file at aFileLocation.
            using (FileStream fileStream = new FileStream(aFileLocation, FileMode.Create, FileAccess.ReadWrite))
            {
                byte[] bytes = new byte[1024];
                int count;
                do
                {
                    count = zipStream.Read(bytes, 0, 1024);
                    fileStream.Write(bytes, 0, count);

                } while (count > 0);

                fileStream.Flush();
            }
        }

        public static void UnZip(string aZippedFile, string aDestination)
        {
            // The stream is closed by the private UnZip when its GZipStream is disposed.
            FileStream stream = new FileStream(aZippedFile, FileMode.Open);
            UnZip(aDestination, stream);
        }

        public static void Zip(string aFile, string aDestination)
        {
            FileStream inFile = null;
            FileStream outFile = null;
            GZipStream gZip = null;

            try
            {
                using (outFile = new FileStream(aDestination, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // leaveOpen is true, so disposing gZip writes the GZip trailer into outFile
                    // without closing it; the outer using then closes the file.
                    using (gZip = new GZipStream(outFile, CompressionMode.Compress, true))
                    {

                        using (inFile = new FileStream(aFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {

                            // The whole source file is read into memory in one buffer before
                            // compressing.
                            byte[] bytes = new byte[inFile.Length];

                            inFile.Read(bytes, 0, bytes.Length);
                            gZip.Write(bytes, 0, bytes.Length);
                        }
                    }
                }

            }
            catch (ObjectDisposedException exception)
            {
                // An ObjectDisposedException is only logged, and the method returns normally.
                Log.WriteErrorLog(exception);
            }
            catch (System.IO.IOException exception)
            {
                Log.WriteErrorLog(exception);
                // I/O errors, such as a missing source file, are logged and then passed on to the
                // caller.
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure becomes alert 5733, capped at five sends, and the caller is
                // not told.
                AlertHandler.SendAlert(5733, "Error during zipping file [" + aFile + "] to [" + aDestination + "]", exception, 5);
            }
        }
    }
}
