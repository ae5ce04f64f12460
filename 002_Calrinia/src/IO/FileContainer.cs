/*
 * Keeps a set of named in-memory files and saves or loads them all as one file under the storage
 * device's containers folder. OpenFile, CopyFile, MoveFile, DeleteFile and the Import methods work
 * only on the in-memory dictionary. IsDirty records writes to stored streams and changes made by
 * copy, move and delete, and a successful Save or Load clears it. Save and Load build a job that
 * runs on the shared static worker and marks the container busy until it ends. In synchronous mode
 * the device is fetched first and the call blocks while pumping gamer services; in asynchronous
 * mode the job itself waits for the device handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Ixrero.Threading;

namespace Ixrero.IO
{
	public class FileContainer
	{
		/// <summary>
		/// Static, so save and load jobs from every container are queued on this one worker.
		/// </summary>
		private static WorkerThread WorkThread = new WorkerThread(1);
        /// <summary>
        /// Blocks the calling thread until the handle is signalled, polling every 15 ms and
        /// updating gamer services with an empty GameTime on each poll.
        /// </summary>
        private static void SyncJobUpdate(WaitHandle AsyncWaitHandle)
        {
            bool guideShown = false;
            while (!AsyncWaitHandle.WaitOne(15, false))
            {
                IxreroGame.Instance.GamerServices.Update(new GameTime());
                // guideShown stays true once the Guide has appeared. From then on every poll
                // clears the screen to black and presents it, even after the Guide closes.
                guideShown = guideShown || Guide.IsVisible;
                if (guideShown)
                {
                    IxreroGame.Instance.GraphicsDevice.Clear(Color.Black);
                    IxreroGame.Instance.GraphicsDevice.Present();
                }
            }
        }

        /// <summary>
        /// Each stored file is one of these. OnWrite fires before each Write or WriteByte, and that
        /// is how the owning container learns it is dirty.
        /// </summary>
        private class MyStream : MemoryStream
        {
            public delegate void DataWrittenHandler(MyStream sender);
            public event DataWrittenHandler OnWrite;

            public MyStream() { }
            /// <summary>
            /// Copies the whole of clone's buffer through WriteTo, whatever clone's position.
            /// OnWrite has no subscribers yet, so the copy does not raise it, and the new stream's
            /// position ends after the copied bytes.
            /// </summary>
            public MyStream(MemoryStream clone)
                : base((int)clone.Length)
            {
                clone.WriteTo(this);
            }
            /// <summary>
            /// Reads clone.Length bytes from clone's current position, so ReadExactly throws
            /// EndOfStreamException if fewer than that remain.
            /// </summary>
            public MyStream(Stream clone)
                : base((int)clone.Length)
            {
                byte[] buffer = new byte[clone.Length];
                clone.ReadExactly(buffer, 0, buffer.Length);
                Write(buffer, 0, buffer.Length);
            }

            /// <summary>
            /// The event is raised before the data is stored, with this stream as sender.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                if (OnWrite != null) { OnWrite(this); }
                base.Write(buffer, offset, count);
            }
            public override void WriteByte(byte value)
            {
                if (OnWrite != null) { OnWrite(this); }
                base.WriteByte(value);
            }

            //Closing or disposing must NOT discard the stream's data.
            public override void Close(){}
            protected override void Dispose(bool disposing){}
        }

		public string Name { get; private set; }
		/// <summary>
		/// Set by writes to stored streams and by copy, move and delete, and cleared by a
		/// successful Save or Load.
		/// </summary>
		public bool IsDirty { get; private set; }
		/// <summary>
		/// True from a job's construction until its DoWorkAndReturn finishes, whether it succeeds
		/// or fails.
		/// </summary>
		public bool IsBusy { get; private set; }

        /// <summary>
        /// Keys are names already passed through CleanFilename, so lookups ignore letter case. A
        /// successful Load replaces the whole dictionary.
        /// </summary>
        Dictionary<string, MyStream> m_files = new Dictionary<string, MyStream>();

		public FileContainer(string ContainerName)
		{
			Name = ContainerName;
			IsBusy = false;
			IsDirty = false;
		}

		private sealed class AsyncSaveJob : AsyncJob<IOResult>
		{
			IAsyncResult<StorageDeviceHelper.AsyncResult> m_getDeviceHandle = null;
			StorageDevice m_device;
			FileContainer m_container;
			bool m_compress;

			/// <summary>
			/// Synchronous form: the device is already chosen, the job is queued, and the
			/// constructor blocks in SyncJobUpdate until the job signals, so the caller receives a
			/// finished job.
			/// </summary>
			public AsyncSaveJob(StorageDevice device, FileContainer container, bool compress, object asyncState)
                : base(asyncState)
			{
				m_device = device;
				m_container = container;
                m_compress = compress;
				m_container.IsBusy = true;
				// Set before queuing so it is already true even if the worker finishes first.
				this.CompletedSynchronously = true;
				WorkThread.AddJob(this);
                FileContainer.SyncJobUpdate(this.AsyncWaitHandle);
			}
			/// <summary>
			/// Asynchronous form: returns as soon as the job is queued, and the worker waits for
			/// the device handle inside DoWorkAndReturn.
			/// </summary>
			public AsyncSaveJob(IAsyncResult<StorageDeviceHelper.AsyncResult> GetDeviceHandle, FileContainer container, bool compress, object asyncState)
                : base(asyncState)
			{
				m_getDeviceHandle = GetDeviceHandle;
				m_container = container;
                m_compress = compress;
				m_container.IsBusy = true;
                WorkThread.AddJob(this);
			}

            /// <summary>
            /// The path is storage.Path combined with the containers folder and then the
            /// container's Name.
            /// </summary>
            string GetFullContainerPath(StorageContainer storage)
            {
                return Path.Combine(storage.Path, Path.Combine("containers", m_container.Name));
            }

			/// <summary>
			/// File layout: one uncompressed bool saying whether the rest is gzip-compressed, then
			/// an Int32 file count, then for each file its length-prefixed name as BinaryWriter
			/// writes strings, an Int32 byte length and the raw bytes. AsyncLoadJob reads exactly
			/// this layout.
			/// </summary>
			protected override IOResult DoWorkAndReturn()
			{
                try
                {
                    if (m_getDeviceHandle != null)
                    {
                        // This runs on the worker thread, so blocking here until the device
                        // request finishes does not stall the caller.
                        m_getDeviceHandle.AsyncWaitHandle.WaitOne();

                        if(m_getDeviceHandle.Result.Device != null)
                        {
                            m_device = m_getDeviceHandle.Result.Device;
                        }else{
                            // No device was obtained, so the device request's own IOResult becomes
                            // this job's result; finally still clears IsBusy.
                            return m_getDeviceHandle.Result.Result;
                        }
                    }


                    using (StorageContainer container = m_device.OpenContainer(IxreroGame.GameName))
                    {
                        string FullPath = GetFullContainerPath(container);

                        FileInfo fi = new FileInfo(FullPath);
                        // The containers subfolder may not exist yet on a fresh device.
                        if (!fi.Directory.Exists) { fi.Directory.Create(); }
                        // FileMode.Create truncates any earlier save of the same name.
                        Stream stream = System.IO.File.Open(FullPath, FileMode.Create, FileAccess.Write);
                        // The flag goes to the raw file stream before any gzip wrapper, so the
                        // loader can read it before deciding whether to decompress.
                        new BinaryWriter(stream).Write(m_compress);
                        if (m_compress)
                        {
                            // leaveOpen is false, so disposing the gzip stream also closes the
                            // file stream beneath it.
                            stream = new GZipStream(stream, CompressionMode.Compress, false);
                        }
                        using (stream)
                        {
                            BinaryWriter bw = new BinaryWriter(stream);
                            bw.Write(m_container.m_files.Count);
                            foreach (KeyValuePair<string, MyStream> kvp in m_container.m_files)
                            {
                                bw.Write(kvp.Key);
                                bw.Write((int)kvp.Value.Length);
                                // WriteTo writes each stream's full contents regardless of its
                                // current Position, so a file left mid-read is still saved whole.
                                kvp.Value.WriteTo(bw.BaseStream);
                            }
                            bw.Flush();
                            bw.Close();
                        }
                    }//Done writing to the container


                    //Success!
                    m_container.IsDirty = false;
                    return IOResult.Succeeded;

                }catch(Exception e){
                    //Handle API specific problems.
                    if (!m_device.IsConnected) { return IOResult.Failed_StorageDeviceLost; }

                    // The device-connection check above takes priority over this mapping.
                    if (e is GamerPrivilegeException) { return IOResult.Failed_NotSignedIn; }

                    //BAD ERROR!
                    return IOResult.Failed_UnkownError;

                }finally{
                    // Runs on every exit path, including the early return when no device was
                    // obtained.
                    m_container.IsBusy = false;
                }
			}
		}

		/// <summary>
		/// Same two constructors and device handling as AsyncSaveJob, but reads the saved file back
		/// into the container.
		/// </summary>
		private class AsyncLoadJob : AsyncJob<IOResult>
		{
			IAsyncResult<StorageDeviceHelper.AsyncResult> m_getDeviceHandle = null;
			StorageDevice m_device;
			FileContainer m_container;

			public AsyncLoadJob(StorageDevice device, FileContainer container, object asyncState)
                : base(asyncState)
			{
				m_device = device;
				m_container = container;
				m_container.IsBusy = true;
				this.CompletedSynchronously = true;
				WorkThread.AddJob(this);
                FileContainer.SyncJobUpdate(this.AsyncWaitHandle);
			}
			public AsyncLoadJob(IAsyncResult<StorageDeviceHelper.AsyncResult> AsyncGetStorageDeviceHandle, FileContainer container, object asyncState)
                : base(asyncState)
			{
				m_getDeviceHandle = AsyncGetStorageDeviceHandle;
				m_container = container;
				m_container.IsBusy = true;
                WorkThread.AddJob(this);
			}

            string GetFullContainerPath(StorageContainer storage)
            {
                return Path.Combine(storage.Path, Path.Combine("containers", m_container.Name));
            }

			protected override IOResult DoWorkAndReturn()
			{
                try
                {
                    if (m_getDeviceHandle != null)
                    {
                        m_getDeviceHandle.AsyncWaitHandle.WaitOne();

                        if (m_getDeviceHandle.Result.Device != null)
                        {
                            m_device = m_getDeviceHandle.Result.Device;
                        }else{
                            return m_getDeviceHandle.Result.Result;
                        }
                    }


                    using (StorageContainer container = m_device.OpenContainer(IxreroGame.GameName))
                    {
                        string FullPath = GetFullContainerPath(container);

                        // When no save exists this throws FileNotFoundException or
                        // DirectoryNotFoundException, which the catch below turns into
                        // Failed_FileNotFound.
                        Stream stream = System.IO.File.Open(FullPath, FileMode.Open, FileAccess.Read);
                        bool compressed;
                        // The using block below has not started yet, so the file stream is closed
                        // here if even the flag cannot be read. The exception is rethrown to the
                        // outer catch, where an empty file's EndOfStreamException becomes
                        // Failed_MemoryCorrupted.
                        try { compressed = new BinaryReader(stream).ReadBoolean(); }
                        catch { stream.Close(); throw; }
                        if (compressed)
                        {
                            stream = new GZipStream(stream, CompressionMode.Decompress, false);
                        }

                        using (stream)
                        {
                            BinaryReader br = new BinaryReader(stream);
                            byte[] filedata = null;


                            // A negative count makes the Dictionary constructor throw, which ends
                            // in Failed_UnkownError.
                            int len = br.ReadInt32();
                            Dictionary<string, MyStream> files = new Dictionary<string, MyStream>(len);

                            for (int i = 0; i < len; ++i)
                            {
                                string name = br.ReadString();
                                int filelen = br.ReadInt32();
                                // One scratch buffer is reused across entries and grows only when
                                // an entry is larger, so entry lengths 10, 4 and 20 allocate
                                // buffers of 10 and then 20.
                                if (filedata == null || filedata.Length < filelen)
                                {
                                    filedata = new byte[filelen];
                                }
                                // A truncated file makes ReadExactly throw EndOfStreamException,
                                // which is reported as Failed_MemoryCorrupted.
                                br.BaseStream.ReadExactly(filedata, 0, filelen);

                                // The MemoryStream views only the first filelen bytes, and
                                // MyStream copies them into its own buffer, so reusing filedata
                                // for the next entry leaves this one unchanged.
                                MyStream loaded = new MyStream(new MemoryStream(filedata, 0, filelen, false));
                                loaded.OnWrite += new MyStream.DataWrittenHandler(m_container.fileStream_OnWrite);
                                // A duplicate name makes Add throw. While the device stays
                                // connected, that ends in Failed_UnkownError.
                                files.Add(name, loaded);
                            }

                            // The old dictionary is swapped out only after every entry has been
                            // read, so a load that fails partway leaves the current files as they
                            // were.
                            m_container.m_files = files;
                            br.Close();
                        }
                    }



                    //Success!
                    m_container.IsDirty = false;
                    return IOResult.Succeeded;
                }catch(Exception e){
                    //Handle API specific problems.
                    if (!m_device.IsConnected) { return IOResult.Failed_StorageDeviceLost; }

                    if (e is FileNotFoundException || e is DirectoryNotFoundException) { return IOResult.Failed_FileNotFound; }

                    if (e is EndOfStreamException) { return IOResult.Failed_MemoryCorrupted; }

                    if (e is GamerPrivilegeException) { return IOResult.Failed_NotSignedIn; }

                    //BAD ERROR
                    return IOResult.Failed_UnkownError;

                }finally{
                    m_container.IsBusy = false;
                }
			}
		}



        #region Public Members (Load, Save, Open, Copy, Delete, Import folder / file)

        /// <summary>
        /// Asynchronous: the job is queued at once and waits for the device request itself.
        /// Synchronous: the device is fetched here first. On success the job constructor blocks
        /// until loading ends, and on failure the device result is returned in a DummyAsyncJob, so
        /// both modes give the same interface.
        /// </summary>
        public IAsyncJob<IOResult> Load(bool Asynchronous, bool ForceDeviceSelect)
        {
            if (Asynchronous)
            {
                return new AsyncLoadJob(
                    StorageDeviceHelper.GetStorageDeviceAsync(ForceDeviceSelect, null), this, null);
            }
            else
            {
                StorageDevice device;
                IOResult result = StorageDeviceHelper.GetStorageDevice(ForceDeviceSelect, out device);
                if (result == IOResult.Succeeded)
                {
                    return new AsyncLoadJob(device, this, null);
                }
                else
                {
                    return new DummyAsyncJob<IOResult>(result, true, true, null);
                }
            }
        }
        /// <summary>
        /// Same flow as the overload above, but the device is requested for the given player.
        /// </summary>
        public IAsyncJob<IOResult> Load(PlayerIndex player, bool Asynchronous, bool ForceDeviceSelect)
        {
            if (Asynchronous)
            {
                return new AsyncLoadJob(
                    StorageDeviceHelper.GetStorageDeviceAsync(player, ForceDeviceSelect, null), this, null);
            }
            else
            {
                StorageDevice device;
                IOResult result = StorageDeviceHelper.GetStorageDevice(player, ForceDeviceSelect, out device);
                if (result == IOResult.Succeeded)
                {
                    return new AsyncLoadJob(device, this, null);
                }
                else
                {
                    return new DummyAsyncJob<IOResult>(result, true, true, null);
                }
            }
        }

        /// <summary>
        /// Same flow as Load. Compressed selects gzip for everything after the leading flag.
        /// </summary>
        public IAsyncJob<IOResult> Save(bool Compressed, bool Asynchronous, bool ForceDeviceSelect)
        {
            if (Asynchronous)
            {
                return new AsyncSaveJob(
                    StorageDeviceHelper.GetStorageDeviceAsync(ForceDeviceSelect, null), this, Compressed, null);
            }
            else
            {
                StorageDevice device;
                IOResult result = StorageDeviceHelper.GetStorageDevice(ForceDeviceSelect, out device);
                if (result == IOResult.Succeeded)
                {
                    return new AsyncSaveJob(device, this, Compressed, null);
                }
                else
                {
                    return new DummyAsyncJob<IOResult>(result, true, true, null);
                }
            }
        }

        /// <summary>
        /// Per-player form of Save, with the same synchronous and asynchronous branches.
        /// </summary>
        public IAsyncJob<IOResult> Save(PlayerIndex player, bool Compressed, bool Asynchronous, bool ForceDeviceSelect)
        {
            if (Asynchronous)
            {
                return new AsyncSaveJob(
                    StorageDeviceHelper.GetStorageDeviceAsync(player, ForceDeviceSelect, null), this, Compressed, null);
            }
            else
            {
                StorageDevice device;
                IOResult result = StorageDeviceHelper.GetStorageDevice(player, ForceDeviceSelect, out device);
                if (result == IOResult.Succeeded)
                {
                    return new AsyncSaveJob(device, this, Compressed, null);
                }
                else
                {
                    return new DummyAsyncJob<IOResult>(result, true, true, null);
                }
            }
        }

        /// <summary>
        /// OpenFile checks the raw filename against these before cleaning it.
        /// </summary>
        static char[] invalidChars = Path.GetInvalidPathChars();

        /// <summary>
        /// Lowercases, turns forward slashes into backslashes, then shortens runs of backslashes by
        /// replacing four, three and two in turn. For example, "Saves//Slot1.DAT" becomes
        /// "saves\slot1.dat".
        /// </summary>
        static string CleanFilename(string filename) 
        {
            return filename
                .ToLower()
                .Replace('/', '\\')
                .Replace("\\\\\\\\", "\\")
                .Replace("\\\\\\", "\\")
                .Replace("\\\\", "\\");
        }

        /// <summary>
        /// Returns the container's own stored stream rather than a copy, so every caller opening
        /// the same name shares one stream and its position. A null result means the mode found
        /// nothing suitable; no exception is thrown for that.
        /// </summary>
        public Stream OpenFile(string filename, FileMode mode)
        {
            if (filename.IndexOfAny(invalidChars) >= 0) { throw new InvalidDataException("The path \"" + filename + "\" contains invalid characters!"); }

            filename = CleanFilename(filename);
            MyStream ret;
            if (!m_files.TryGetValue(filename, out ret)) { ret = null; }
            switch (mode)
            {
                // CreateNew refuses an existing name by returning null. A new stream starts empty
                // at position 0, and creating it does not by itself set IsDirty.
                case FileMode.CreateNew:
                    if (ret == null)
                    {
                        m_files[filename] = ret = new MyStream();
                        ret.OnWrite += new MyStream.DataWrittenHandler(fileStream_OnWrite);
                        return ret;
                    }
                    else
                    {
                        return null;
                    }
                case FileMode.Open:
                    // Open rewinds to the start so reads see the whole file; a missing file gives
                    // null.
                    if (ret != null) { ret.Seek(0, SeekOrigin.Begin); }
                    return ret;
                // Create forgets any existing stream and falls into CreateNew, which installs a
                // fresh empty stream under the name.
                case FileMode.Create:
                    ret = null;
                    goto case FileMode.CreateNew;
                // Append moves to the end of an existing file; a missing file gives null rather
                // than being created.
                case FileMode.Append:
                    if (ret != null) { ret.Seek(0, SeekOrigin.End); }
                    return ret;
                // Recurses with the already-cleaned name into the Open or CreateNew branch.
                case FileMode.OpenOrCreate:
                    if (ret != null)
                    {
                        return OpenFile(filename, FileMode.Open);
                    }
                    else
                    {
                        return OpenFile(filename, FileMode.CreateNew);
                    }
                // Like Create, this drops the old data by installing a fresh empty stream, so a
                // name that did not exist is created too.
                case FileMode.Truncate:
                    ret = null;
                    goto case FileMode.CreateNew;
                default:
                    throw new InvalidOperationException("Unknown 'mode' while opening file!");
            }
        }

        /// <summary>
        /// Subscribed to every stored stream and raised before each write.
        /// </summary>
        void fileStream_OnWrite(MyStream sender)
        {
            IsDirty = true;
        }

        public bool FileExists(string filename)
        {
            return m_files.ContainsKey(CleanFilename(filename));
        }

        /// <summary>
        /// The copy gets its own buffer, so later writes to either file leave the other unchanged.
        /// An existing dest is overwritten, and a missing source returns false.
        /// </summary>
        public bool CopyFile(string source, string dest)
        {
            source = CleanFilename(source);
            dest = CleanFilename(dest);
            if (FileExists(source))
            {
                // The cast selects the MemoryStream constructor, which copies the whole buffer
                // through WriteTo.
                MyStream copy = new MyStream((MemoryStream)m_files[source]);
                copy.OnWrite += new MyStream.DataWrittenHandler(fileStream_OnWrite);
                m_files[dest] = copy;
                IsDirty = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Moves the same stream object under the new key, overwriting any file already at dest.
        /// The move itself writes nothing, so IsDirty is set here.
        /// </summary>
        public bool MoveFile(string source, string dest)
        {
            source = CleanFilename(source);
            dest = CleanFilename(dest);
            if (FileExists(source))
            {
                MyStream moved = m_files[source];
                m_files.Remove(source);
                m_files[dest] = moved;
                IsDirty = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false, with IsDirty unchanged, when no file of that cleaned name exists.
        /// </summary>
        public bool DeleteFile(string filename)
        {
            filename = CleanFilename(filename);
            if (FileExists(filename))
            {
                m_files.Remove(filename);
                IsDirty = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A relative folder is taken relative to the content root directory.
        /// </summary>
        public bool ImportFolder(string sourceFolder, string destRelPath, bool recursive)
        {
            if (!Path.IsPathRooted(sourceFolder))
            {
                sourceFolder = Path.Combine(IxreroGame.Instance.Content.RootDirectory, sourceFolder);
            }
            return this.ImportFolder(new DirectoryInfo(sourceFolder), destRelPath, recursive);
        }
        /// <summary>
        /// Imports every file, then each subfolder when recursive, under destRelPath. &amp;= keeps
        /// going after a failure, so the result is true only when each import succeeded. A missing
        /// folder returns false.
        /// </summary>
        public bool ImportFolder(DirectoryInfo folder, string destRelPath, bool recursive)
        {
            if (folder.Exists)
            {
                bool imported = true;
                foreach (FileInfo fi in folder.GetFiles())
                {
                    imported &= this.ImportFile(fi.FullName, Path.Combine(destRelPath, fi.Name));
                }
                if (recursive)
                {
                    foreach (DirectoryInfo subfolder in folder.GetDirectories())
                    {
                        imported &= this.ImportFolder(subfolder, Path.Combine(destRelPath, subfolder.Name), true);
                    }
                }
                return imported;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception while opening or reading, including a missing file, yields false instead
        /// of propagating.
        /// </summary>
        public bool ImportFile(string sourceFileName, string destFileName)
        {
            if (!Path.IsPathRooted(sourceFileName))
            {
                sourceFileName = Path.Combine(IxreroGame.Instance.Content.RootDirectory, sourceFileName);
            }
            try
            {
                using (FileStream fs = File.Open(sourceFileName, FileMode.Open, FileAccess.Read))
                {
                    this.ImportFile(fs, destFileName);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Copies the stream's bytes from its current position into a new stored file, replacing
        /// any entry of that name. The handler is subscribed after the copy, so importing alone
        /// does not set IsDirty.
        /// </summary>
        public void ImportFile(Stream filedata, string destFileName)
        {
            destFileName = CleanFilename(destFileName);
            MyStream ms = new MyStream(filedata);
            m_files[destFileName] = ms;
            ms.OnWrite += new MyStream.DataWrittenHandler(fileStream_OnWrite);
        }

        #endregion
    }
}
