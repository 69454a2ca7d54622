/*
 * Opens a COM port by device path, clears bit 14 of its device control block Flags and closes the
 * port again, all through kernel32 calls. Callers use only Execute, which runs the private
 * constructor inside a using block. The constructor opens and checks the handle, then
 * DisableAbortOnError reads the block with GetDcb, changes the one bit and writes it back with
 * SetDcb. Each Win32 failure becomes an IOException carrying the system message and an
 * HRESULT-style code. The handle is the only state, and it is closed by Dispose or by the
 * constructor's failure path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace GalraRix
{
    /// <summary>
    /// Clears the abort-on-error flag in the device control block of a serial port, so that
    /// communication errors do not stop further reads and writes on the port.
    /// </summary>
    internal sealed class SerialPortFixer : IDisposable
    {
        /// <summary>
        /// Sequential layout keeps the fields in declaration order so the struct can be passed by
        /// reference to GetCommState and SetCommState; only Flags is writable because it is the
        /// only field this class changes.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        private struct DCB
        {
            public readonly UInt32 DCBlength;
            public readonly UInt32 BaudRate;
            public UInt32 Flags;
            public readonly UInt16 wReserved;
            public readonly UInt16 XonLim;
            public readonly UInt16 XoffLim;
            public readonly Byte ByteSize;
            public readonly Byte Parity;
            public readonly Byte StopBits;
            public readonly Byte XonChar;
            public readonly Byte XoffChar;
            public readonly Byte ErrorChar;
            public readonly Byte EofChar;
            public readonly Byte EvtChar;
            public readonly UInt16 wReserved1;
        }

        /// <summary>
        /// Filled by ClearCommError, but its counts are never read here.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        private struct COMSTAT
        {
            public readonly UInt32 Flags;
            public readonly UInt32 cbInQue;
            public readonly UInt32 cbOutQue;
        }

        [DllImport( "kernel32.dll", CharSet = CharSet.Auto, SetLastError = true )]
        private static extern Int32 FormatMessage( Int32 dwFlags, HandleRef lpSource, Int32 dwMessageId, Int32 dwLanguageId, StringBuilder lpBuffer, Int32 nSize, IntPtr lpArguments );

        [DllImport( "kernel32.dll", CharSet = CharSet.Auto, SetLastError = true )]
        private static extern Boolean GetCommState( SafeFileHandle hFile, ref DCB lpDCB );

        [DllImport( "kernel32.dll", CharSet = CharSet.Auto, SetLastError = true )]
        private static extern Boolean SetCommState( SafeFileHandle hFile, [In] ref DCB lpDCB );

        [DllImport( "kernel32.dll", CharSet = CharSet.Auto, SetLastError = true )]
        private static extern Boolean ClearCommError( SafeFileHandle hFile, ref Int32 lpErrors, ref COMSTAT lpStat );

        [DllImport( "kernel32.dll", CharSet = CharSet.Auto, SetLastError = true )]
        private static extern SafeFileHandle CreateFile( String lpFileName, Int32 dwDesiredAccess, Int32 dwShareMode, IntPtr lpSecurityAttributes, Int32 dwCreationDisposition, Int32 dwFlagsAndAttributes, IntPtr hTemplateFile );

        [DllImport( "kernel32.dll", SetLastError = true )]
        private static extern Int32 GetFileType( SafeFileHandle hFile );

        private SafeFileHandle _handle;

        private SerialPortFixer( String portName )
        {
            // Only the prefix is checked, ignoring case, so "com3" passes while null, "" or "LPT1"
            // throw before any handle is opened.
            if ( portName == null || !portName.StartsWith( "COM", StringComparison.OrdinalIgnoreCase ) )
            {
                throw new ArgumentException( "Invalid Port", "portName" );
            }
            var _hFile = SerialPortFixer.CreateFile( @"\\.\" + portName, unchecked((Int32)0xC0000000), 0, IntPtr.Zero, 3, unchecked((Int32)0x40000000), IntPtr.Zero );
            if ( _hFile.IsInvalid )
            {
                ThrowWin32Exception();
            }
            // Any failure after the handle is opened, including one from DisableAbortOnError,
            // closes the handle and clears the field before rethrowing, so a failed constructor
            // leaves nothing open.
            try
            {
                var _fileType = SerialPortFixer.GetFileType( _hFile );
                // Only file types 2 and 0 are accepted; any other device behind the name is
                // rejected through the catch below.
                if ( _fileType != 2 && _fileType != 0 )
                {
                    throw new ArgumentException( "Invalid Port", "portName" );
                }
                this._handle = _hFile;
                DisableAbortOnError();
            }
            catch
            {
                _hFile.Close();
                this._handle = null;
                throw;
            }
        }

        /// <summary>
        /// All work happens in the constructor; the empty using block only makes sure the handle is
        /// closed straight after the Flags change is written.
        /// </summary>
        public static void Execute( String portName )
        {
            using ( var _serialPortFixer = new SerialPortFixer( portName ) )
            {
                // nothing
            }
        }

        public void Dispose()
        {
            // The null check makes repeated Dispose calls harmless.
            if ( this._handle != null )
            {
                this._handle.Close();
                this._handle = null;
            }
        }

        private void DisableAbortOnError()
        {
            var _dcb = default( DCB );
            GetDcb( ref _dcb );
            // Clears only bit 14 and writes every other flag and field back exactly as read.
            _dcb.Flags &= ~( 1U << 14 );
            SetDcb( ref _dcb );
        }

        private static String GetWin32ErrorMessage( Int32 errorCode )
        {
            var sb = new StringBuilder( 512 );
            // A nonzero return means the message was written into the 512-character buffer;
            // otherwise the fixed text is used, so building an error message never throws a second
            // exception.
            if ( SerialPortFixer.FormatMessage( 12800, new HandleRef( null, IntPtr.Zero ), errorCode, 0, sb, sb.Capacity, IntPtr.Zero ) != 0 )
            {
                return sb.ToString();
            }
            return "Unknown Error";
        }

        private static Int32 MakeHRFromErrorCode( Int32 errorCode )
        {
            // ORs the code into a fixed negative mask, so the Win32 code occupies the low bits of
            // the HResult given to IOException.
            return -2147024896 | errorCode;
        }

        private static void ThrowWin32Exception()
        {
            // This works because every import sets SetLastError = true; it must run before any
            // other call that could overwrite the last error.
            var _errorCode = Marshal.GetLastWin32Error();
            throw new IOException( SerialPortFixer.GetWin32ErrorMessage( _errorCode ), SerialPortFixer.MakeHRFromErrorCode( _errorCode ) );
        }

        private void GetDcb( ref DCB dcb )
        {
            var _lpErrors = 0;
            var _lpStat = default( COMSTAT );
            // Makes up to 10 attempts. Each attempt clears pending port errors first and stops on
            // the first successful GetCommState; after the tenth failure it throws with the last
            // error. A failing ClearCommError throws at once without retrying.
            for ( var _i = 0; _i < 10; _i++ )
            {
                if ( !SerialPortFixer.ClearCommError( _handle, ref _lpErrors, ref _lpStat ) )
                {
                    ThrowWin32Exception();
                }
                if ( SerialPortFixer.GetCommState( _handle, ref dcb ) )
                {
                    break;
                }
                if ( _i == 9 )
                {
                    ThrowWin32Exception();
                }
            }
        }

        private void SetDcb( ref DCB dcb )
        {
            var _lpErrors = 0;
            var _lpStat = default( COMSTAT );
            // Same retry pattern as GetDcb, around SetCommState.
            for ( var _i = 0; _i < 10; _i++ )
            {
                if ( !SerialPortFixer.ClearCommError( _handle, ref _lpErrors, ref _lpStat ) )
                {
                    ThrowWin32Exception();
                }
                if ( SerialPortFixer.SetCommState( _handle, ref dcb ) )
                {
                    break;
                }
                if ( _i == 9 )
                {
                    ThrowWin32Exception();
                }
            }
        }
    }
}
