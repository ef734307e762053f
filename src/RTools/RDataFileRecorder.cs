/*
 * Opens one file for the object's whole life, creating or truncating it when isOverwite is true
 * and appending otherwise. Each WriteBytes flushes, so its bytes are handed to the operating
 * system before it returns.
 */
using System;
using System.IO;

namespace RTools
{
    public class RDataFileRecorder
    {
        FileStream fs;

        public RDataFileRecorder(String fileName, Boolean isOverwite)
        {
            if(isOverwite)
            {
                fs = new FileStream(fileName, FileMode.Create);
            }
            else
            {
                fs = new FileStream(fileName, FileMode.Append);
            }
        }

        public void WriteBytes(byte[] data, int offset, int length)
        {
            this.fs.Write(data, offset, length);
            this.fs.Flush();
        }
    }
}
