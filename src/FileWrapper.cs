/*
 * Tracks one file by id, with size, a count named left that starts equal to size, and either an
 * open stream that chunks are written to or a name for reading.
 */
using System;
using System.IO;

namespace AirScreenPCClient
{
    class FileWrapper
    {
        public int id = 0;
        public int size;
        public int left;
        public byte[] data;
        public string name;
        FileStream fs;

        public FileWrapper(int id, int size, FileStream fs)
        {
            this.id = id;
            this.size = size;
            this.left = size;
            this.fs = fs;
        }


        public FileWrapper(int id, int size, string name)
        {
            this.id = id;
            this.size = size;
            this.left = size;
            this.name = name;
        }

        public void ReadData(string fullName)
        {
            data = new byte[size];
            using (FileStream fsm = new FileStream(fullName, FileMode.Open))
            {
                // A single Read may return fewer than size bytes, which leaves the rest of data
                // zero.
                fsm.Read(data, 0, data.Length);
            }
        }

        public void WriteData(byte[] buf, int offset, int count)
        {
            fs.Write(buf, offset, count);
        }

        public void Close()
        {
            Console.WriteLine("FileWrapper Close");
            fs.Dispose();
            fs.Close();
            fs = null;
        }


    }
}
