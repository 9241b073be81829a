using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ElriZo.Capture
{
    public class SktDebug
    {
        /// <summary>
        /// Bits 0x1 to 0x8 select severity and bits 0x10 and up select modules. The default enables
        /// trace, warning and error for every module. A message tagged DBGSKT_ALWAYS passes
        /// whatever this level holds.
        /// </summary>
        private static int gSktDbgLevel = SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR | SktDebug.DBGSKT_LEVEL.DBGSKT_MODULES;
        private static int gSktDbgChannel = DBGSKT_CHANNEL.DBG_DEBUG_OUTPUT;
        /// <summary>
        /// A message shows file and line only when every bit it carries is in this mask. So by
        /// default a module-tagged error such as DBGSKT_COREE (0x14) gets them, while any trace or
        /// warning does not.
        /// </summary>
        private static int gSktDbgFileLineLevel = DBGSKT_LEVEL.DBGSKT_ERROR | DBGSKT_LEVEL.DBGSKT_MODULES;
        private const string SKTDEBUG_MODULE_NAME = "Capture";
        private const int SKTDEBUG_FILE_LINE_LEVEL = SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
        public const int DBGSKT_MAX_LENGTH = 256;
        public const int DBGSKT_MAX_FILENAME_LENGTH = 32;
        public const string gszSktError = "!!Error!! ";
        public const string gszSktWarning = "Warning! ";
        public const string gszSktLine = "(%d) ";
        public const string gszSktCarriageReturn = "\n";
        /// <summary>
        /// Module bits start at 0x10 so they never overlap the severity nibble. The combined
        /// constants OR the two together, e.g. DBGSKT_CORET = 0x10 | 0x1 = 0x11.
        /// </summary>
        public const int DBGSKT_CORE = 0x00000010;
        public const int DBGSKT_CORET = DBGSKT_CORE | SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int DBGSKT_COREW = DBGSKT_CORE | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING;
        public const int DBGSKT_COREE = DBGSKT_CORE | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
        public const int DBGSKT_LISTENER = 0x00000020;
        public const int DBGSKT_LISTENERT = DBGSKT_LISTENER | SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int DBGSKT_LISTENERW = DBGSKT_LISTENER | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING;
        public const int DBGSKT_LISTENERE = DBGSKT_LISTENER | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
        public const int DBGSKT_PROTOCOL = 0x00000040;
        public const int DBGSKT_PROTOCOLT = DBGSKT_PROTOCOL | SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int DBGSKT_PROTOCOLW = DBGSKT_PROTOCOL | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING;
        public const int DBGSKT_PROTOCOLE = DBGSKT_PROTOCOL | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
        public const int DBGSKT_SERIAL = 0x00000080;
        public const int DBGSKT_SERIALT = DBGSKT_SERIAL | SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int DBGSKT_SERIALW = DBGSKT_SERIAL | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING;
        public const int DBGSKT_SERIALE = DBGSKT_SERIAL | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
        public const int DBGSKT_DEVICEINT = 0x00000100;
        public const int DBGSKT_DEVICEINTT = DBGSKT_DEVICEINT | SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int DBGSKT_DEVICEINTW = DBGSKT_DEVICEINT | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING;
        public const int DBGSKT_DEVICEINTE = DBGSKT_DEVICEINT | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
        public const int DBGSKT_RX = 0x00000200;
        public const int DBGSKT_RXT = DBGSKT_RX | SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int DBGSKT_RXW = DBGSKT_RX | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING;
        public const int DBGSKT_RXE = DBGSKT_RX | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;
        public const int DBGSKT_TX = 0x00000400;
        public const int DBGSKT_TXT = DBGSKT_TX | SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE;
        public const int DBGSKT_TXW = DBGSKT_TX | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING;
        public const int DBGSKT_TXE = DBGSKT_TX | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR;

        public class DBGSKT_LEVEL
        {
            public const int DBGSKT_TRACE = 0x00000001;
            public const int DBGSKT_WARNING = 0x00000002;
            public const int DBGSKT_ERROR = 0x00000004;
            public const int DBGSKT_ALWAYS = 0x00000008;
            /// <summary>
            /// Every bit above the severity nibble. As an int this value is negative, hence
            /// unchecked.
            /// </summary>
            public const int DBGSKT_MODULES = unchecked((int)0xFFFFFFF0);
        }

        /// <summary>
        /// Channel values are bit flags meant to be OR-ed together. SktDbgTrace acts only on
        /// DBG_DEBUG_OUTPUT and DBG_DEBUG_EXTERNAL.
        /// </summary>
        public class DBGSKT_CHANNEL
	    {
		    public const int DBG_DEBUG_OUTPUT = 0x00000001;
		    public const int DBG_DEBUG_FILE = 0x00000002;
		    public const int DBG_DEBUG_PORT = 0x00000004;
		    public const int DBG_DEBUG_EXTERNAL = 0x00000008;
	    }

        /// <summary>
        /// File and line are passed as "" and 0, so when the file/line level matches, the trace
        /// shows "(0) ".
        /// </summary>
        public static void DBGSKT_MSG(int level, string text)
        {
                SktDbgTrace(SKTDEBUG_MODULE_NAME, level, /*__FILE__*/ "", /*__LINE__*/ 0, text);
        }

        /// <summary>
        /// Expression has already been evaluated by the caller, and the incoming Result value is
        /// overwritten by it. The loop body runs exactly once because SktDbgReturn(false) ends it.
        /// The hex part casts to int, so only the low 32 bits are shown.
        /// </summary>
        public static long DBGSKT_SUCCESS( long Result, long Expression )
        {        
            do
            {
                Result = Expression;
                if( !SktErrors.SKTSUCCESS( Result ) )
                {
                    DBGSKT_MSG( DBGSKT_LEVEL.DBGSKT_ERROR,  System.Convert.ToString(Expression) + " returned " + System.Convert.ToString(Result)+ "(0x" + System.Convert.ToString((int)Result, 16) + ")" );
                }
            } while( SktDbgReturn( false ) );
            return Result;
        }

        /// <summary>
        /// Logs an error and returns false when result differs from expectingResult. Otherwise it
        /// returns true and logs nothing.
        /// </summary>
        public static Boolean DBGSKT_EXPECTING( long result, string expression, long expectingResult )
        {
            Boolean bReturn = true;
            if( result != expectingResult )
            {
                DBGSKT_MSG( DBGSKT_LEVEL.DBGSKT_ERROR,  expression + " returned " + System.Convert.ToString(result)+ "(0x" + System.Convert.ToString(result, 16) + ") " + "instead of " + System.Convert.ToString(expectingResult)+ "(0x" + System.Convert.ToString(expectingResult, 16) + ")" );
                bReturn = false;
            }
            return bReturn;
        }

        public static void DBGSKT_ENABLE( int level )
        {
            SktDbgEnable(level);
        }

        public static void DBGSKT_DISABLE( int level )
        {
            SktDbgDisable(level);
        }

        /// <summary>
        /// The value is returned through the first element, so level must have at least one
        /// element.
        /// </summary>
        public static void DBGSKT_GETLEVEL( int[] level )
        {
            level[0] = SktDbgGetLevel();
        }
        
        public static void DBGSKT_SETLEVEL( int level )
        {
            SktDbgSetLevel(level);
        }

        public static void DBGSKT_GETCHANNEL( int[] channel )
        {
            channel[0] = SktDbgGetChannel();
        }
        
        public static void DBGSKT_SETCHANNEL( int channel )
        {
            SktDbgSetChannel(channel);
        }
        
        public static Boolean DBGSKT_TEST()
        {
            return SktDbgTest();
        }
        
        public static void DBGSKT_SETFILELINELEVEL( int level )
        {
            SktDbgSetFileLineLevel( level );
        }

        public static void DBGSKT_GETFILELINELEVEL( int[] level )
        {
            level[0] = SktDbgGetFileLineLevel();
        }

        public delegate void SktDebugExternal( string traces );
        /// <summary>
        /// The callback is invoked only while the DBG_DEBUG_EXTERNAL channel bit is set. Passing
        /// null stops external delivery.
        /// </summary>
        public static void DBGSKT_SETTRACEEXTERNAL( SktDebugExternal pfnTraceExternal )
        {
            gSktDbgExternalTrace = pfnTraceExternal;
        }

        public static long DBGSKT_EVAL( long result, string expression )
        {
            return Eval(result, expression);
        }

        /// <summary>
        /// Counts only traces sent to the debug-output channel. SktDbgTest compares its growth
        /// against 31.
        /// </summary>
        private static int gSktDbgLineCount = 0;
        private static SktDebugExternal gSktDbgExternalTrace = null;

        private static void SktDbgTrace( string pszPrefix, 
                                                    int nLevel, 
                                                    string fileName, 
                                                    int nLine, 
                                                    string format )
        {
            Boolean bIsMessageTruncated = false;
            int nSeverity = SktDebug.SktOutput.kDebug;
            // Filtering happens before any string is built, so suppressed messages cost only the
            // level check.
            if( SktDbgCheckLevel( nLevel ) == true )
            {
                // Every trace starts as "ticks:threadhash:" followed by the optional "prefix ".
                StringBuilder trace = new StringBuilder(DBGSKT_MAX_LENGTH);

                // Start with the ticks
                trace.Append( System.Environment.TickCount.ToString() + ":" );

                // The ThreadId has been added to distinguish threads
                trace.Append( Thread.CurrentThread.GetHashCode().ToString() + ":" );

                if(pszPrefix != string.Empty)
                {
                    // Add the prefix if there is one
                    trace.Append(pszPrefix);
                    trace.Append(" ");
                }

                // Add the File name and the Line only if the right level is supplied
                if( SktDbgCheckFileLineLevel( nLevel ) == true )
                {
                    if( fileName.Length > DBGSKT_MAX_FILENAME_LENGTH)
                    {
                        // Truncate it so we can only see the last part
                        fileName =  fileName.Substring( DBGSKT_MAX_FILENAME_LENGTH );

                        // this is to notify the User that the string has been truncated
                        trace.Append("...");
                    }
                    trace.Append(fileName);
                    trace.Append("(" + nLine + ") ");
                }
                // When a level has both the error and warning bits, both tags are appended, and
                // the warning severity wins because it is assigned last.
                if( ( nLevel & DBGSKT_LEVEL.DBGSKT_ERROR ) == DBGSKT_LEVEL.DBGSKT_ERROR)
                {
                    trace.Append(gszSktError);
                    nSeverity = SktDebug.SktOutput.kError;
                }
                if( ( nLevel & DBGSKT_LEVEL.DBGSKT_WARNING ) == DBGSKT_LEVEL.DBGSKT_WARNING)
                {
                    trace.Append(gszSktWarning);
                    nSeverity = SktDebug.SktOutput.kWarning;
                }

                /*
                * Just double check we do not overflow the tracing buffer, since we don't have the
                * prefix size at compile time it is possible to abort stack allocated resources if
                * the traces are too long
                */
                if( format.Length > DBGSKT_MAX_LENGTH - trace.Length )
                {
                    format = format.Substring(0, DBGSKT_MAX_LENGTH - trace.Length - 5);
                    bIsMessageTruncated = true;
                }

                trace.Append(format);

                if( bIsMessageTruncated == true) {
                    // this is to notify the User that the string has been truncated
                    trace.Append("...");
                }

                // The newline is added only if the result stays strictly below DBGSKT_MAX_LENGTH,
                // so a line that already fills the budget goes out without it.
                if( trace.Length + gszSktCarriageReturn.Length < DBGSKT_MAX_LENGTH )
                {
                    trace.Append(gszSktCarriageReturn);
                }

                // check the channel
                if( ( SktDbgGetChannel() & DBGSKT_CHANNEL.DBG_DEBUG_OUTPUT ) == DBGSKT_CHANNEL.DBG_DEBUG_OUTPUT )
                {
                    // Both channels receive the identical formatted string, including the newline.
                    SktDebug.SktOutput.print(nSeverity, pszPrefix, trace.ToString() );
                    gSktDbgLineCount++;
                }

                // check whether the trace override is enabled
                if( ( SktDbgGetChannel() & DBGSKT_CHANNEL.DBG_DEBUG_EXTERNAL ) == DBGSKT_CHANNEL.DBG_DEBUG_EXTERNAL )
                {
                    // check whether the callback have been setup
                    if( gSktDbgExternalTrace != null )
                    {
                        // and notify it
                        gSktDbgExternalTrace( trace.ToString() );
                    }
                }
            }
        }

        /// <summary>
        /// A message passes when every bit it carries is enabled, or when it carries DBGSKT_ALWAYS.
        /// For example, DBGSKT_LISTENERE (0x24) needs both 0x20 and 0x04, while
        /// DBGSKT_LISTENER | DBGSKT_ALWAYS (0x28) always passes.
        /// </summary>
        private static Boolean SktDbgCheckLevel( int nLevel )
        {
            return ( gSktDbgLevel & nLevel ) == nLevel
                   || ( nLevel & DBGSKT_LEVEL.DBGSKT_ALWAYS ) == DBGSKT_LEVEL.DBGSKT_ALWAYS;
        }

        private static void SktDbgDisable( int nLevel )
        {
            // Clears only the given bits and leaves the others as they were.
            gSktDbgLevel &= ~(nLevel);
        }

        private static void SktDbgEnable( int nLevel )
        {
            gSktDbgLevel |= nLevel;
        }

        private static int SktDbgGetChannel()
        {
            return gSktDbgChannel;
        }

        private static void SktDbgSetChannel( int newDbgChannel )
        {
            gSktDbgChannel = newDbgChannel;
        }

        private static int SktDbgGetLevel()
        {
            return gSktDbgLevel;
        }

        private static void SktDbgSetLevel( int newDbgLevel )
        {
            gSktDbgLevel = newDbgLevel;
        }

        private static void SktDbgSetFileLineLevel( int nLevel )
        {
            gSktDbgFileLineLevel = nLevel;
        }

        private static int SktDbgGetFileLineLevel()
        {
            return gSktDbgFileLineLevel;
        }

        private static Boolean SktDbgCheckFileLineLevel( int nLevel )
        {
            return ( gSktDbgFileLineLevel & nLevel ) == nLevel;
        }

        // only used to transform the (SktDbgReturn(BOOL};) macro into a loop to enable
        // local variable declaration
        private static Boolean SktDbgReturn( Boolean bReturn )
        {
            return bReturn; 
        }
        
        /// <summary>
        /// Each element's low byte becomes two uppercase hex digits, e.g. 0x1A3 gives "A3". size
        /// must not exceed data.Length. Any exception drops the whole dump without output, and size
        /// &lt;= 0 prints nothing.
        /// </summary>
        private static void SktDbgDumpByte( string prefix, int level,string file, int line, string dataPrefix, char[] data, int size )
        {
            if( size > 0 )
            {
                try {
                    char[] tmp = new char[size*2];
                    int tmpIndex = 0;
                    for( int index = 0; index < size; index++)
                    {
                        char d;
                        for( int digit = 0; digit < 2; digit++)
                        {
                            d = data[index];
                            // keep only 0xFF
                            d = (char)(d & 0xFF);
                            if( digit == 0)
                            {
                                // for the first digit shift the high nibble into the low nibble
                                d >>= 4;
                            }
                            else
                            {
                                // for the second digit mask the low nibble
                                d = (char)(d & 0xF);
                            }
                            //now convert this nibble into alphanum characters
                            if( d >= 0x0 && d <= 0x9 )
                            {
                                tmp[tmpIndex++] = (char)('0' + d);
                            }
                            else if( d >= 0xA && d <= 0xF )
                            {
                               tmp[tmpIndex++] = (char)('A' + d - 0xA);
                            }
                            else
                            {
                                // should never occur, just making sure
                                tmp[tmpIndex++] = '?';
                            }
                        }
                    }
                    // reuse the trace functions
                    SktDbgTrace( prefix, level, file, line, dataPrefix + new string(tmp) );
		        } catch(Exception) {
                }
            }
        }

        /* unfortunately a macro cannot call a sub function that returns the result which would
        break the macro, several macros have been implemented for specific sub function calls need,
        however there were too many cases and none was done
        */
        public static long Eval( long result, string strExpression )
        { 
            if( !SktErrors.SKTSUCCESS( result ) )
            {
                string err = "Error: " + result.ToString() + " " + strExpression;
                DBGSKT_MSG (DBGSKT_LEVEL.DBGSKT_ERROR, err);
            }
            return result; 
        }

        /// <summary>
        /// Traces under the module prefix with empty file name and line 0, like DBGSKT_MSG.
        /// </summary>
        public static void DBGSKT_DUMPBYTE( int level, string prefix, char[] data, int size )
        {
            SktDbgDumpByte( SKTDEBUG_MODULE_NAME, level, /*__FILE__*/ "", /*__LINE__*/ 0, prefix, data, size );
        }
        
        /// <summary>
        /// Exercises level, module and file/line filtering, then checks that at least 31 lines
        /// reached the debug-output channel. This only counts if DBG_DEBUG_OUTPUT is set. The level
        /// is restored by clearing all bits but ALWAYS and then OR-ing the initial level back. So
        /// the ALWAYS bit keeps its state from during the test.
        /// </summary>
        private static Boolean SktDbgTest()
        {
            Boolean bRootReturnValue = true;

            int nInitialSktDbgLevel = SktDbgGetLevel();
            
            // A non-success value, so Eval emits an error line.
            DBGSKT_EVAL( -37, "SktScanErrors.ESKT_COMMANDDENIED" );
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS, "DEBUG LIB TEST" );
            
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS, "Dbg Level:0x" + System.Convert.ToString( SktDbgGetLevel(), 16 ) + " before disabling everything" );

            // this is to store the lineCount before the test is restarted
            int initialLineCount = gSktDbgLineCount;

            // Disable Trace, Warnings and Error
            DBGSKT_DISABLE( SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR );
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS,  "New Dbg Level:0x" + System.Convert.ToString( SktDbgGetLevel(), 16 ) );
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE, "You should not see this trace");
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING, "You should not see this warning");
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR, "You should not see this error");

            // Enable Error
            DBGSKT_ENABLE( SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR );
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS,  "New Dbg Level:0x" + System.Convert.ToString( SktDbgGetLevel(), 16 ) );
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE, "You should not see this trace"); 
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING, "You should not see this warning");
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR, "You should see this error");

            // Enable Warning
            DBGSKT_ENABLE(SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING);
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS,  "New Dbg Level:0x" + System.Convert.ToString( SktDbgGetLevel(), 16 ));
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE, "You should not see this trace"); 
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING, "You should see this warning");
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR, "You should see this error");

            // Enable Trace
            DBGSKT_ENABLE(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE);
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS,  "New Dbg Level:0x" + System.Convert.ToString( SktDbgGetLevel(), 16 ));
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE, "You should see this trace");
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING, "You should see this warning");
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR, "You should see this error");

            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE, "This is a long trace that is even longer than the max supported by this SKTDBG lib, as you can see I can type a long sentence that will eventually get truncated to the maximum size Here is the rest of the string so it can be very long. Hopefully it won't crash your application Because that would be bad" );
        
            // display the current level for File name and Line Number
            int[] currentLevel = new int[1];
            DBGSKT_GETFILELINELEVEL( currentLevel );
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS, "Current level for File name and Line number:0x" + System.Convert.ToString( currentLevel[0], 16 ) );

            // Set the File name and the line number for all the levels
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS, "Set the File name and line number for all levels"   );
            // Includes ALWAYS so the test's own status lines also get file and line.
            DBGSKT_SETFILELINELEVEL( SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE | SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING | SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR | SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS );

            // Display trace, warning and error all with file name and lines
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE, "You should see the file name and the line number" );
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING, "You should see the file name and the line number");
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR, "You should see the file name and the line number" );

            // Restore the file name and the line level
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS, "Restore the Current level for File name and Line number"   );
            // The saved value comes from DBGSKT_GETFILELINELEVEL above, so the caller's setting is
            // put back.
            DBGSKT_SETFILELINELEVEL( currentLevel[0] );
            
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_TRACE, "You should not see the file name and the line number" );
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_WARNING, "You should not see the file name and the line number");
            DBGSKT_MSG(SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR, "You should see the file name and the line number" );

            // Now let's play with other modules.
            // notice that there is no specific prefixing for specific module
            // Just need to use them in additions

            // Disable all the modules
            DBGSKT_DISABLE( SktDebug.DBGSKT_LEVEL.DBGSKT_MODULES );

            // Leave only core enabled
            DBGSKT_ENABLE( DBGSKT_CORE );
            DBGSKT_MSG(DBGSKT_LISTENERT, "You should not see this trace");
            DBGSKT_MSG(DBGSKT_LISTENERW, "You should not see this trace");
            DBGSKT_MSG(DBGSKT_LISTENERE, "You should not see this trace");

            // The listener module is disabled, so this line passes only through its own ALWAYS
            // bit.
            DBGSKT_MSG(DBGSKT_LISTENER | SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS,  "You should see this trace");

            // all of those should be displayed now
            DBGSKT_MSG(DBGSKT_CORET, "You should see this trace");
            DBGSKT_MSG(DBGSKT_COREW, "You should see this trace");
            DBGSKT_MSG(DBGSKT_COREE, "You should see this trace");
            DBGSKT_MSG(DBGSKT_CORE | SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS, "You should see this trace");

            DBGSKT_ENABLE( SktDebug.DBGSKT_LEVEL.DBGSKT_MODULES );

            DBGSKT_MSG(DBGSKT_LISTENERT, "You should see this trace");
            DBGSKT_MSG(DBGSKT_LISTENERW, "You should see this trace");
            DBGSKT_MSG(DBGSKT_LISTENERE, "You should see this trace");
            DBGSKT_MSG(DBGSKT_LISTENER | SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS,  "You should see this trace");
            
            
            // This is not part of SktDbg but it was the most appropriate test that was available at the time
            DBGSKT_SUCCESS( 
                          DBGSKT_SUCCESS( 
                          DBGSKT_SUCCESS( 0,
                                            -19),
                                            0),
                                            1 );

            // disable everything but the always level
            DBGSKT_DISABLE( ~SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS );
            
            // Restore the KSTDBG level
            DBGSKT_ENABLE( nInitialSktDbgLevel );
            DBGSKT_MSG( SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS,  "Restore Dbg Level to:0x" + System.Convert.ToString( SktDbgGetLevel(), 16 ) );
            
            // this is to verify that the correct number of lines have been set since the beginning of test
            if( ( gSktDbgLineCount - initialLineCount ) < 31)
            {
                int displayedLineCount= gSktDbgLineCount - initialLineCount;
                DBGSKT_MSG(DBGSKT_LEVEL.DBGSKT_ERROR, "Number of displayed traces doesn't match:" + System.Convert.ToString(displayedLineCount) + " instead of " + System.Convert.ToString( 31) );
                bRootReturnValue = false;
            }
            return bRootReturnValue;
        }
        
        /// <summary>
        /// Sink for the DBG_DEBUG_OUTPUT channel. It receives severity, prefix and the fully
        /// formatted line.
        /// </summary>
        private static class SktOutput
	    {
            public const int kDebug = 1;
            public const int kWarning = 2;
            public const int kError = 3;

            public static void print(int level, string tag, string text)
            {
                System.Diagnostics.Trace.Write(text);
            }
    	};

    }
}
