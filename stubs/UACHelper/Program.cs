// Plain stand-in for the helper service that injects the receiver's mouse and keyboard input on the active
// desktop (and would send frames of the secure desktop). It serves the "AirScreenUACHelper" named pipe and
// prints the tag and length of each message it receives; it injects nothing and sends no frames.
using System;
using System.IO;
using System.IO.Pipes;

namespace UACHelper
{
    class Program
    {
        private const string PipeName = "AirScreenUACHelper";

        static void Main(string[] args)
        {
            while (true)
            {
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte))
                {
                    Console.WriteLine("Waiting for a client on pipe " + PipeName);
                    pipe.WaitForConnection();
                    Console.WriteLine("Client connected");

                    try
                    {
                        ReadMessages(pipe);
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine("Pipe error: " + e.Message);
                    }

                    Console.WriteLine("Client gone");
                }
            }
        }

        /// <summary>
        /// Reads messages (int tag, int total length including the 8-byte header, then the body) until the
        /// client closes the pipe.
        /// </summary>
        private static void ReadMessages(Stream pipe)
        {
            byte[] header = new byte[8];

            while (ReadFully(pipe, header, 8))
            {
                int tag = BitConverter.ToInt32(header, 0);
                int length = BitConverter.ToInt32(header, 4);

                if (length < 8)
                {
                    Console.WriteLine("Bad length " + length + " for tag 0x" + tag.ToString("X8"));
                    return;
                }

                byte[] body = new byte[length - 8];

                if (!ReadFully(pipe, body, body.Length))
                {
                    return;
                }

                Console.WriteLine("Message tag 0x" + tag.ToString("X8") + " length " + length);
            }
        }

        /// <summary>
        /// Reads exactly count bytes; false when the stream ends first.
        /// </summary>
        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int received = 0;

            while (received < count)
            {
                int n = stream.Read(buffer, received, count - received);

                if (n <= 0)
                {
                    return false;
                }

                received += n;
            }

            return true;
        }
    }
}
