/*
 * Declares contracts for encryption, hashing, proxy test results, password change events and a
 * shell data store, then adds two working helpers. Tail watches one file from a background thread,
 * polling every 750 ms and raising its tail event with any text appended since the last read.
 * DelayedQueueComponent collects filesystem events from any thread into a locked list. A repeating
 * timer, started by the first event, hands the whole batch to FilesChanged once no event has
 * arrived for ProcessChangesDelay milliseconds. Each new event resets that quiet period, so a
 * steady stream of changes postpones delivery.
 */
namespace Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using Utilities.IO;
    using ErrorReporting;
    using ICSharpCode.SharpZipLib.GZip;
    using ICSharpCode.SharpZipLib.Tar;
    using ICSharpCode.SharpZipLib.Zip;
    using Interfaces;
    using log4net;
    using System.Data.Entity;
    using ShellExtension.Data;

    public interface ICertificateCrypter
    {
        System.String encrypt(System.String pString, X509Certificate2 pCert);
        System.String decrypt(System.String pString, X509Certificate2 pCert);
        System.Byte[] encrypt(System.Byte[] clearData, X509Certificate2 pCert);
        System.Byte[] decrypt(System.Byte[] cipherData, X509Certificate2 pCert);
    }

    /// <summary>
    /// Summary description for ICrypter.
    /// </summary>
    public interface ICrypter
    {
        System.String Encrypt(System.String pString, string pPassword);
        
        System.String Decrypt(System.String pString, string pPassword);

        System.Byte[] Encrypt(System.Byte[] clearData, System.String Password);
        System.Byte[] Decrypt(System.Byte[] cipherData, System.String Password);
    }

    public interface ICryptoService
    {
        int HashIterations { get; set; }
        int SaltSize { get; set; }
        string PlainText { get; set; }
        string HashedText { get; }
        string Salt { get; set; }

        string Compute();
        string Compute(string textToHash);
        string Compute(string textToHash, int saltSize, int hashIterations);
        string Compute(string textToHash, string salt);

        string GenerateSalt();
        string GenerateSalt(int hashIterations, int saltSize);

        bool Compare(string passwordHash1, string passwordHash2);
    }

    public interface IOSCredentialCrypter
    {
        System.Byte[] decrypt(System.Byte[] pCipherData);
        System.String decrypt(System.String pBase64CipherText);
        System.Byte[] encrypt(System.Byte[] pClearData);
        System.String encrypt(System.String pClearText);
    }

    public interface IPasswordCrypter
    {
        System.String encrypt(System.String pString, System.String pPassword);
        System.String decrypt(System.String pString, System.String pPassword);
        System.Byte[] encrypt(System.Byte[] clearData, string Password);
        System.Byte[] decrypt(System.Byte[] cipherData, string Password);
    }

    /// <summary>
    /// How to report proxy connection test results. A proxy and a destination
    /// can be reachable, the destination can be unreachable, or the proxy may
    /// require authentication.
    /// </summary>
    public enum ConnectionStatusOverProxy
    {
        DestinationReachable,
        DestinationUnreachable,
        ProxyAuthenticationRequired
    }

    public enum ProxyAuthMethod
    {
        None,
        Basic,
        Ntlm,
        Unknown,
        Err
    }

    public interface IPasswordProvider
    {
        event PasswordChangedEventHandler PasswordChanged;
    }

    /// <summary>
    /// Raised through IPasswordProvider.PasswordChanged; the sender is the provider whose password
    /// changed.
    /// </summary>
    public delegate void PasswordChangedEventHandler(object sender, PasswordEventArgs e);

    /// <summary>
    /// Adds nothing to EventArgs, so handlers learn only that a change happened, not the new value.
    /// </summary>
    public class PasswordEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Mirrors the members of an Entity Framework DbContext, so code written against it reaches the
    /// four entity sets and commits changes through SaveChanges.
    /// </summary>
    public interface IShellDataContext
    {
        DbSet<Ignore> Ignores { get; set; }
        DbSet<PathStatus> PathStatuses { get; set; }
        DbSet<ShellSetting> ShellSettings { get; set; }
        DbSet<Workspace> Workspaces { get; set; }

        int SaveChanges();
    }

    public interface IUpgrade
    {
        bool upgrade();
    }
}

namespace Utilities.IO
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Events come from the thread started in run, not from the caller's thread, so handlers must
    /// marshal to a UI thread themselves.
    /// </summary>
    public class Tail
    {

        #region fields

        private Thread _thdTail;

        private string _strFilePath = null;

        /// <summary>
        /// Set by stop and read both by the polling loop and by onTail. Once true, no further text
        /// is delivered and the loop ends after its current sleep.
        /// </summary>
        private bool _blnCancelled = false;
        #endregion
        public Tail( string pFilename )
        {
            _strFilePath = pFilename;
        }

        #region events
        public event TailEventHandler tail;
        private void onTail( String pTail )
        {
            // Checking the flag here also drops text read in the same poll that stop interrupted.
            if( !_blnCancelled && tail != null )
                tail( this, new TailEventArgs( pTail ) );
        }
        #endregion

        public void run()
        {
            // An empty file is created so tailing can begin before the writer has produced it.
            // Failures are swallowed and caught by the next existence check.
            if( !File.Exists( this._strFilePath ) )
            {
                try
                {
                    File.Create( this._strFilePath ).Close();
                }
                catch { }
            }

            // Failure is reported through the tail event rather than thrown, so subscribers
            // receive it like ordinary file text.
            if( !File.Exists( this._strFilePath ) )
            {
                onTail( String.Format( "Can't tail \"{0}\" File does not exist.", this._strFilePath ) );
                return;
            }

            // The random suffix only separates thread names when the same file name is tailed more
            // than once; collisions are still possible.
            int rnd = new Random().Next( 1, 9999 );
            var fileName = "unknown";
            try
            {
                fileName = Path.GetFileName( this._strFilePath );
            }
            catch (Exception)
            {
            }

            // A background thread does not keep the process alive, so an unstopped tail ends with
            // the application.
            this._thdTail = new Thread( new ThreadStart( this.tailFile ) )
            {
                Name = "TAIL-" + fileName + "-" +  rnd, IsBackground = true
            };
            this._thdTail.Start();
        }
      
        /// <summary>
        /// Returns at once without joining the thread. Because the flag is never reset, a later
        /// call to run starts a thread that exits immediately.
        /// </summary>
        public void stop()
        {
            this._blnCancelled = true;
        }

        private void tailFile()
        {
            try
            {
                // FileShare.ReadWrite lets the writing process keep the file open and keep
                // appending while it is read here.
                using( var sr = new StreamReader( new FileStream( this._strFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) ) )
                {
                    // The first read starts 1024 bytes before the end, so subscribers get roughly
                    // the last kilobyte. A 5000-byte file starts at 3976, while a 600-byte file is
                    // read whole from 0.
                    var lngLastMaxOffset = sr.BaseStream.Length;
                    if( lngLastMaxOffset > 1024 )
                        lngLastMaxOffset -= 1024;
                    else
                        lngLastMaxOffset = 0;

                    while( !_blnCancelled )
                    {
                        Thread.Sleep( 750 );
                        
                        try
                        {
                            // No change in length means nothing new, so the poll is skipped.
                            if( sr.BaseStream.Length == lngLastMaxOffset )
                                continue;

                            // In case of log rolling, just reset.
                            if( sr.BaseStream.Length < lngLastMaxOffset )
                            {
                                // After a roll-over the next poll reads the new file from its
                                // start.
                                lngLastMaxOffset = 0;
                                continue;
                            }

                            sr.BaseStream.Seek( lngLastMaxOffset, SeekOrigin.Begin );
                            String strLine = sr.ReadToEnd();
                            onTail( strLine );
                            // The next poll resumes where this read stopped. From offset 3976 in a
                            // 5200-byte file, ReadToEnd delivers 1224 bytes and the offset becomes
                            // 5200.
                            lngLastMaxOffset = sr.BaseStream.Position;
                        }
                        catch( Exception x )
                        {
                            // The offset is left unchanged, so the same range is tried again on
                            // the next poll.
                            onTail( String.Format( "An exception occurred in tailing {0}.", this._strFilePath ) );
                            onTail( x.Message );
                            onTail( x.StackTrace );
                        }
                    }

                    sr.Close();
                    sr.Dispose();
                }

            }
            catch( Exception x )
            {
                // Reached mainly when the file cannot be opened; the thread then ends and no
                // further text arrives.
                onTail( String.Format( "An exception occurred in tailing {0}.", this._strFilePath ) );
                onTail( x.Message );
                onTail( x.StackTrace );
            }
        }
    }

    public delegate void TailEventHandler( object sender, TailEventArgs e );

    /// <summary>
    /// Tail holds one chunk, which can span many lines or be one of the error messages written by
    /// tailFile.
    /// </summary>
    public class TailEventArgs : EventArgs
    {
        private string _strTail;
        public TailEventArgs( string pTail )
        {
            this._strTail = pTail;
        }

        public string Tail
        {
            get {return this._strTail;}
        }
    }

}
namespace Utilities.Delay
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Timers;
    using ErrorReporting;
    using Interfaces;
    using log4net;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Debounces filesystem events. Events pile up in _EventChanges and are released together once
    /// the filesystem has been quiet long enough.
    /// </summary>
    public class DelayedQueueComponent : IDelayedQueueComponent
    {
        #region Timer

        protected Timer _delayTimer;

        /// <summary>
        /// Time of the most recently accepted event. OnTimerElapsed measures the quiet period from
        /// here.
        /// </summary>
        protected DateTime _LastChangetimeStamp;

        #endregion

        #region Events and Delegates

        public event EventHandler Error;

        public event FilesChangedEventHandler FilesChanged;

        #endregion

        /// <summary>
        /// Pending events, guarded by locking the list itself. Writers are AddChangedFile and
        /// NotifyChangedFiles.
        /// </summary>
        protected List<IFilesystemEvent> _EventChanges;

        #region Public Methods

        /// <summary>
        /// Quiet period in milliseconds. The timer only checks once a second, so a lone event is
        /// delivered on the first tick that finds more than this much time has passed since it
        /// arrived.
        /// </summary>
        public int ProcessChangesDelay { get; set; } = 1000;

        #endregion

        private static readonly ILog log = LogManager.GetLogger( typeof( DelayedQueueComponent ) );

        #region Public Methods
        #region Constructor and Destructor

        // Instantiate the timer. Start it when a file event occurs, then See if the FilesChanged timeout has elapsed. If it has
        // call FilesChanged. If it hasn't add more time to the clock (if no events have occurred, the timer will run out, if not.
        // then there is time left.
        public DelayedQueueComponent()
        {
            InitTimer();
            this._EventChanges = new List<IFilesystemEvent>();
        }

        /// <summary>
        /// The delay only sets the quiet period; the timer interval stays at 1000 ms whatever the
        /// delay.
        /// </summary>
        public DelayedQueueComponent( int delay )
        {
            ProcessChangesDelay = delay;
            InitTimer();
            this._EventChanges = new List<IFilesystemEvent>();
        }

        private void InitTimer()
        {
            this._delayTimer = new Timer();
            this._delayTimer.Interval = 1000;
            this._delayTimer.Enabled = false;
            // AutoReset keeps the timer ticking while the quiet period has not yet passed.
            // NotifyChangedFiles turns it off once a batch is sent.
            this._delayTimer.AutoReset = true;
            this._delayTimer.Elapsed += this.OnTimerElapsed;
        }
        #endregion
        #endregion

        #region Filesystem Functions

        public void AddChangedFile( IFilesystemEvent pEvent )
        {
            try
            {
                // Events for paths containing ".unison.tmp" are dropped and never queued.
                if( pEvent.RelativePath.Contains( ".unison.tmp" ) )
                {
                    return;
                }

                // Also dropped are paths whose full path contains ".Sync" and whose relative path
                // ends in ".sync". Both tests are case-sensitive.
                if( pEvent.FullPath.Contains( ".Sync" ) && pEvent.RelativePath.EndsWith( ".sync" ) )
                {
                    return;
                }

                lock( this._EventChanges )
                {
                    this._EventChanges.Add( pEvent );
                }

                // Setting the timestamp on every event pushes delivery back each time. Events
                // arriving every half second keep the batch waiting until they stop.
                this._LastChangetimeStamp = DateTime.Now;
                this.StartTimer();
            }
            catch( Exception ex )
            {
                // On any exception, such as a null path, the event is logged and not queued.
                log.Info( "Exception happend during addChangedFile, will fullsync" );
                log.Error( "Exception: ", ex );
            }
        }

        private void StartTimer()
        {
            try
            {
                if( !this._delayTimer.Enabled )
                {
                    this._delayTimer.Enabled = true;
                }
            }
            catch( Exception x )
            {
                ErrorReporter.report( LogCode.FSW_FSWTIMER, "An error occurred in the FileSystemWatcher. Could not start the Timer.", x );
                Error?.Invoke( this, new EventArgs() );
            }
        }

        // Called every time the timer expires. Subtract the current time from the LastChangeTIME and see if it
        // exceeds the FilesChanged delay.
        private void OnTimerElapsed( object sender, ElapsedEventArgs e )
        {
            // Runs on a thread-pool thread, so it can overlap AddChangedFile calls from other
            // threads.
            if( DateTime.Now.Subtract( this._LastChangetimeStamp ).TotalMilliseconds > ProcessChangesDelay )
            {
                this.NotifyChangedFiles();
            }
        }

        /// <summary>
        /// Notify that files have changed, called when the timer elapses.
        /// Inheriting classes shouuld override this to receive notification
        /// of file changes.
        /// </summary>
        public virtual void NotifyChangedFiles()
        {
            try
            {
                // The timer is stopped before the batch is taken. The next AddChangedFile starts
                // it again.
                this._delayTimer.Enabled = false;
            }
            catch( Exception )
            {
            }

            List<IFilesystemEvent> arrChanges;
            lock( this._EventChanges )
            {
                // Copying and clearing under one lock means events added while subscribers run go
                // into the next batch instead of being lost or sent twice.
                arrChanges = new List<IFilesystemEvent>( this._EventChanges );
                this._EventChanges.Clear();
            }
            if( arrChanges.Count > 0 )
            {
                // Builds log text only: the part of each path before its first separator ("C:"
                // from "C:\a\b"), made distinct and joined with no separator. A path with no
                // separator gives an empty string.
                string output = arrChanges.Select( evnt => { var x = evnt.FullPath.IndexOf( Path.DirectorySeparatorChar ); return new string( evnt.FullPath.Take( x ).ToArray() ); } ).Distinct().Aggregate( ( one, two ) => one + two );
                log.Info( "Notifying changed files, on " + output + ",clearing paths at " + DateTime.Now.ToString( "o" ) );
                OnFilesChanged( arrChanges );
            }
        }

        /// <summary>
        /// Raises the Files Changed event.
        /// </summary>
        public void OnFilesChanged( List<IFilesystemEvent> pChangedPaths )
        {
            // The count is checked again here because this method is public and can be called with
            // an empty list.
            if( pChangedPaths.Count > 0 )
            {
                FilesChanged?.Invoke( this, new FilesChangedEventArgs( pChangedPaths ) );
            }
        }

        /// <summary>
        /// Sends the pending batch at once instead of waiting for the quiet period.
        /// NotifyChangedFiles then disables the timer, so it ends up off after this call.
        /// </summary>
        public void ForceUpdate()
        {
            // Reset timer
            this._LastChangetimeStamp = DateTime.Now;
            this._delayTimer.Stop();
            this._delayTimer.Start();
            this.NotifyChangedFiles();
        }

        #endregion

        #region IDisposable Members

        private bool _disposed;

        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Only the timer is released, and only when disposing is true. The finalizer path changes
        /// nothing and leaves _disposed false.
        /// </summary>
        public virtual void Dispose( bool disposing )
        {
            if( this._disposed )
            {
                return;
            }

            if( disposing )
            {
                this._disposed = true;

                // Clean up managed resources
                if( this._delayTimer != null )
                {
                    this._delayTimer.Enabled = false;
                    this._delayTimer.Elapsed -= this.OnTimerElapsed;
                    this._delayTimer.Dispose();
                }
            }
        }

        ~DelayedQueueComponent()
        {
            if( this._disposed )
            {
                return;
            }

            this.Dispose( false );
        }
        #endregion
    }

    #region Event Args

    public delegate void FilesChangedEventHandler( object sender, FilesChangedEventArgs e );

    public interface IDelayedQueueComponent
    {
        event EventHandler Error;

        event FilesChangedEventHandler FilesChanged;

        int ProcessChangesDelay { get; set; }

        void AddChangedFile( IFilesystemEvent pEvent );

        void ForceUpdate();
    }

    /// <summary>
    /// ChangedPaths holds the very list passed in, which NotifyChangedFiles creates as a fresh copy
    /// for each batch.
    /// </summary>
    public class FilesChangedEventArgs : EventArgs
    {

        public FilesChangedEventArgs( List<IFilesystemEvent> pChangedPaths )
        {
            this.ChangedPaths = pChangedPaths;
        }

        public List<IFilesystemEvent> ChangedPaths { get; private set; }
    }
    #endregion
}
