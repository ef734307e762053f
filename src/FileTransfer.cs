/*
 * Queues files for sending to the server and pushes them from a background thread that the
 * constructor starts. SetTransferFileInfo hands over a batch of paths. The worker gives each path
 * an entry with an unused random id and sends a request packet for it. It then waits until
 * FileRequestAccept, called from another thread with that id, moves the entry to Accept. After
 * that, each pass of the worker loop sends one chunk of every accepted file until the file is
 * finished, and finished entries leave the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using RTools;
using System.Threading;
using System.Collections.Generic;
using System.IO;

namespace AirScreenPCClient
{
    class FileTransfer
    {
        private Thread fileThread;
        /// <summary>
        /// Holds every queued file. Only the worker thread adds or removes entries;
        /// FileRequestAccept just looks one up under the same lock.
        /// </summary>
        private List<TransferFileInfo> transferFileInfo;

        private bool isNewFiles;
        private string[] newFiles;

        /// <summary>
        /// Divided by packageCountPerSecond, this gives the chunk size used in FileSending: 102400
        /// / 1 = 102400 bytes per packet.
        /// </summary>
        private int byteLimitPerSecond = 1024 * 100;
        private int packageCountPerSecond = 1;

        public FileTransfer()
        {
            isNewFiles = false;

            fileThread = new Thread(FileTransferThread);
            fileThread.Name = "file transfer thread";
            fileThread.IsBackground = true;
            transferFileInfo = new List<TransferFileInfo>();

            fileThread.Start();
        }

        /// <summary>
        /// Keeps a reference to the caller's array. If this is called again before the worker takes
        /// the batch, the earlier batch is replaced and never queued.
        /// </summary>
        public void SetTransferFileInfo(string[] fullNames)
        {
            lock (transferFileInfo)
            {
                newFiles = fullNames;
                isNewFiles = true;
            }
        }

        /// <summary>
        /// Loops with no sleep, so it spins whenever nothing is queued. The list is changed, and read
        /// from FileRequestAccept on another thread, under lock(transferFileInfo); so is the new
        /// batch taken.
        /// </summary>
        private void FileTransferThread()
        {
            while (true)
            {

                // This lock covers the whole if statement, so SetTransferFileInfo can't swap the
                // batch while it is being turned into entries.
                lock (transferFileInfo)
                if (isNewFiles){
                    TransferFileInfo tfi;

                    foreach(string fullName in newFiles){
                        tfi = new TransferFileInfo();
                        tfi.fullName = fullName;

                        // Length and directory are read once, here. FileSending later reopens the
                        // file from directory and name, and this length decides when sending
                        // stops.
                        FileInfo fileInfo = new FileInfo(fullName);

                        tfi.name = fileInfo.Name;
                        tfi.length = fileInfo.Length;
                        tfi.dirctory = fileInfo.DirectoryName;
                        tfi.state = FileTransferState.Request;

                        tfi.id = randId.Next();
                        // Redraws until no queued entry has the id, because FileRequestAccept
                        // finds entries by id alone.
                        while(transferFileInfo.Find(item => item.id == tfi.id) != null){
                            tfi.id = randId.Next();
                        }

                        transferFileInfo.Add(tfi);
                    }

                    isNewFiles = false;

                }

                // Walked without the lock because the list only changes on this thread. A Request
                // entry becomes WaitAccept inside FileRequest, so it is not also sent in the same
                // pass.
                foreach (TransferFileInfo item in transferFileInfo)
                {
                    if (item.state == FileTransferState.Request)
                    {
                        FileRequest(item);
                    }

                    if (item.state == FileTransferState.Accept || item.state == FileTransferState.Sending){
                        FileSending(item);
                    }
                }

                // Find gives the first finished entry or null, and Remove(null) leaves the list
                // unchanged, so at most one entry goes per pass.
                lock (transferFileInfo)
                    transferFileInfo.Remove(transferFileInfo.Find(
                        item => item.state == FileTransferState.Finish));
            }
        }


        /// <summary>
        /// try send a file request to the server
        /// </summary>

        private void FileRequest(TransferFileInfo tfi)
        {
            var nameBytes = System.Text.Encoding.UTF8.GetBytes(tfi.name);
            var filecotrol = new byte[20 + nameBytes.Length];

            // Request packet: a fixed marker, the total size at 4, the queued length at 8, the id
            // at 12, the name's byte count at 16 and the UTF-8 name from 20, in the machine's byte
            // order. A 5-byte name such as "a.txt" makes a 25-byte packet.
            BitConverter.GetBytes(0x63626160).CopyTo(filecotrol, 0);
            BitConverter.GetBytes(20 + nameBytes.Length).CopyTo(filecotrol, 4);
            BitConverter.GetBytes(tfi.length).CopyTo(filecotrol, 8);
            BitConverter.GetBytes(tfi.id).CopyTo(filecotrol, 12);
            BitConverter.GetBytes(nameBytes.Length).CopyTo(filecotrol, 16);
            nameBytes.CopyTo(filecotrol, 20);

            // Set so the entry is not requested again; only FileRequestAccept moves it on.
            tfi.state = FileTransferState.WaitAccept;

            AirScreenGlobalParameters.airScreenServerAction.SendDataToServer(filecotrol);
            
        }

        public void FileRequestAccept(int fileId)
        {
            TransferFileInfo item;
            lock (transferFileInfo)
                item = transferFileInfo.Find(i => i.id == fileId);

            if (item != null)
            {
                item.state = FileTransferState.Accept;
            };
        }

        /// <summary>
        /// try send the file until was all sent
        /// </summary>
        private void FileSending(TransferFileInfo tfi)
        {
            tfi.state = FileTransferState.Sending;

            if (tfi.fs == null){
                tfi.fs = new FileStream(tfi.dirctory + @"\" + tfi.name, FileMode.Open, FileAccess.Read);
            }
          
            int size = byteLimitPerSecond / packageCountPerSecond;
            byte[] data = new byte[size];

            int readSize = tfi.fs.Read(data, 0, size);

            // Data packet: marker, total size at 4, id at 8, payload size at 12, then readSize
            // bytes from 16. A 250000-byte file goes as chunks of 102400, 102400 and 45200 bytes,
            // and the third call finishes it.
            var filecotrol = new byte[16 + readSize];

            BitConverter.GetBytes(0x63626163).CopyTo(filecotrol, 0);
            BitConverter.GetBytes(16 + readSize).CopyTo(filecotrol, 4);
            BitConverter.GetBytes(tfi.id).CopyTo(filecotrol, 8);
            BitConverter.GetBytes(readSize).CopyTo(filecotrol, 12);
            Array.Copy(data, 0, filecotrol, 16, readSize);


            AirScreenGlobalParameters.airScreenServerAction.SendDataToServer(filecotrol);

            tfi.offset += readSize;

            // The transfer finishes once the offset reaches the length taken when the file was
            // queued, or once Read returns 0 because the file shrank.
            if (tfi.offset >= tfi.length || readSize == 0)
            {
                tfi.state = FileTransferState.Finish;
                tfi.fs.Close();
            }
        }

        /// <summary>
        /// Static, so every FileTransfer instance draws ids from one generator; Next gives
        /// non-negative ints.
        /// </summary>
        static Random randId = new Random();
    }
}
