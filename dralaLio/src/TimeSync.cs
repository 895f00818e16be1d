/*
 * Sets the Windows system clock from a time server's daytime reply. SynchronizeClock picks a
 * random server from ServerList.xml, opens TCP port 13 and reads the whole reply. ParseResults
 * turns that reply into a UTC DateTime, and SetTime applies it through the Win32 SetSystemTime
 * call. The result, the offset between local and server time and the next sync time go to the
 * event log, to fields of SharedState and, through WriteResults, to dorvedorTime.xml. Rejected
 * replies and name-resolution errors are retried against another random server up to a shared
 * limit; other failures record a reason in NextSyncTime or the event log and end the pass.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Globalization;
using Galsalia.Configuration;

namespace dralaLio
{
	#region Clase TimeSync
	/// <summary>
	/// Synchronize a computer's clock with that of a time server.
	/// </summary>
	public class TimeSync
	{
		#region Struct
		/// <summary>
		/// Mirrors the Win32 SYSTEMTIME layout; the field order, with day of week before day, must
		/// stay as it is because the struct is marshalled field by field to SetSystemTime.
		/// </summary>
		private struct SYSTEMTIME
		{
			public ushort wYear;
			public ushort wMonth;
			public ushort wDayOfWeek;
			public ushort wDay;				
			public ushort wHour;
			public ushort wMinute;
			public ushort wSecond;
			public ushort wMilliseconds;
		}
		#endregion
		
		#region Declaraciones
		/// <summary>
		/// Set on each pass to the path of dorvedorTime.exe.config; if that file is absent,
		/// synchronization stops.
		/// </summary>
		private string ConfigFilePath = "";
		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error report why a call returned zero.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
		extern static int SetSystemTime(ref SYSTEMTIME lpSystemTime);	
		#endregion
		#region Constructores
		/// <summary>
		/// Public constructor
		/// </summary>
		public TimeSync(string Language)
		{		
			// An unknown culture name makes the CultureInfo constructor throw here, before
			// anything else is set.
			SharedState.Culture = new CultureInfo(Language);
			Thread.CurrentThread.CurrentUICulture = SharedState.Culture;
		}
		#endregion
		#region Metodos
		/// <summary>
		/// Establece el valor de la hora del sistema.
		/// </summary>
		/// <param name="dteNISTTime"></param>
		private void SetTime(DateTime dteNISTTime)
		{
			try
			{
				// SetSystemTime takes UTC, and ParseResults returns a value marked as UTC, so the
				// fields are copied without any time-zone conversion.
				SYSTEMTIME st = new SYSTEMTIME();

				//Convertimos los datos
				st.wYear = (ushort)Convert.ToInt16(dteNISTTime.Year);
                    st.wMonth = (ushort)Convert.ToInt16(dteNISTTime.Month);  
				st.wDay = (ushort)Convert.ToInt16(dteNISTTime.Day);
				st.wDayOfWeek = (ushort)Convert.ToInt16(dteNISTTime.DayOfWeek);
				st.wHour = (ushort)Convert.ToInt16(dteNISTTime.Hour);
				st.wMinute = (ushort)Convert.ToInt16(dteNISTTime.Minute);
				st.wSecond = (ushort)Convert.ToInt16(dteNISTTime.Second);
				st.wMilliseconds = (ushort)Convert.ToInt16(dteNISTTime.Millisecond);

				//do the set; devuelve 0 cuando el proceso no tiene el privilegio de cambiar la hora
				if(SetSystemTime(ref st) == 0)
				{
					// Wraps the Windows error code so the caller's catch can log a readable
					// message.
					throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Returns DateTime.MinValue for any reply it does not accept, and SynchronizeClock treats
		/// that as a signal to try another server; a reply too short for these substrings throws
		/// instead.
		/// </summary>
		private DateTime ParseResults(string Results)
		{
			try
			{
				//"UTC(NIST)" tells us its valid string. Time and date not valid without this
				if (Results.Substring(38,9) != "UTC(NIST)")
				{
					return DateTime.MinValue;
				}
				//the health code; 0 means its okay
				if (Results.Substring(30,1) != "0")
				{
					return DateTime.MinValue;
				}

				//get the numbers
				int intModifiedJulianDay = Convert.ToInt32(Results.Substring(1,5));
				int intYear = Convert.ToInt32(Results.Substring(7,2));
				int intMonth = Convert.ToInt32(Results.Substring(10,2));
				int intDay = Convert.ToInt32(Results.Substring(13,2));				
				int intHour = Convert.ToInt32(Results.Substring(16,2));
				int intMinute = Convert.ToInt32(Results.Substring(19,2));
				int intSecond = Convert.ToInt32(Results.Substring(22,2));

				//if we are before the epoch, we didn't really get the date
				if(intModifiedJulianDay < 15020) 
				{
					return DateTime.MinValue;
				}

				//the modified julian day tells us the century
				if(intModifiedJulianDay > 51544) 
				{
					// The reply carries only two digits of year, so the century comes from the day
					// count: MJD 60000 with year 23 gives 2023, and MJD 50000 with year 95 gives
					// 1995.
					intYear += 2000;
				}
				else 
				{
					intYear += 1900;
				}

				//return the complete next time syncronization
				return new System.DateTime(intYear, intMonth, intDay, intHour, intMinute, intSecond, DateTimeKind.Utc);
			}
			catch
			{
				throw;
			}
		}		
		/// <summary>
		/// Runs one synchronization pass; the loop repeats only through continue, to retry with a
		/// new server, and otherwise the final break ends it.
		/// </summary>
		public void SynchronizeClock()
		{		
			//Server Elemento [<Server01>]
			string strServerName = "";
			//Mensaje
			string strMessage = "";
			string strServerKey = "";

			StreamReader reader = null;	
			while(true)
			{
				try
				{					
					// An unsupported location is logged and the pass ends without contacting any
					// server or writing NextSyncTime.
					if(!Globalization.IsLocationSupported())
					{
						SharedState.eventLog.WriteEntry(Globalization.UnsupportedMessage, EventLogEntryType.FailureAudit);
						break;
					}
					//Obtenemos la ubicacion del directoria actual
					ConfigFilePath = SharedState.AppConfig.GetConfigFilePath("dorvedorTime.exe.config", true);
					if(File.Exists(ConfigFilePath)== false)
					{
						SharedState.eventLog.WriteEntry(SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error01"),
							EventLogEntryType.Error,501);
						break;
					}
					// strServerKey is filled even when the name comes back empty, so the message
					// below shows which ServerList entry is missing.
					strServerName = GetServerName(out strServerKey);									
					if(strServerName==null || strServerName.Length==0)
					{
						strMessage = SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error02") + 
							" '" + strServerName + "' " + 
							SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error03") + 
							" '" + strServerKey + "' " + 
							SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error04");
						SharedState.eventLog.WriteEntry(strMessage, EventLogEntryType.Error,900);
						// Several failure paths write a bracketed reason into NextSyncTime in
						// place of a date, so readers of dorvedorTime.xml can see why no next sync
						// is scheduled.
						SharedState.TimeSettings.WriteSetting("NextSyncTime","(" 
							+ SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error05")
							+ " '" + strServerKey + "')");
						break;
					}					
					// Called for its side effect of storing SyncHours in
					// SharedState.intFrequencyTime, which is used further down; a non-numeric
					// setting throws and lands in the generic catch.
					GetFrequencyTime();
					SharedState.eventLog.WriteEntry(SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg01") + " (" + strServerName + ").",EventLogEntryType.Information);
					//Creamos el canal de comunicación a los servidores.
					reader=new StreamReader(new TcpClient(strServerName,13).GetStream());
					//Recuperamos el DateTime del sistema en formato UTC
                              SharedState.dteSystemTimeBeforeUpdate = DateTime.UtcNow;
					//Recuperamos el string de los servidores
					string data=reader.ReadToEnd();
					//Parseamos el valor del returns string a DateTime
					SharedState.dteSystemTimeAfterUpdate = ParseResults(data);
					//Chequeamos si tenemos datos in el DateTime
					if(SharedState.dteSystemTimeAfterUpdate==DateTime.MinValue) 
					{
						//Reintentamos con otro servidor, hasta 10 veces
						if(++SharedState.intRetryCount<=10)
						{
							// continue still runs the finally block, which closes this reader and
							// restores the language before the next server is tried. With the
							// count starting at 0, the first ten rejected replies retry and the
							// eleventh gives up.
							continue;
						}
						SharedState.eventLog.WriteEntry(SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error08"),
							EventLogEntryType.Error,203);
						SharedState.TimeSettings.WriteSetting("NextSyncTime","(" + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error09") + ")");
						SharedState.intRetryCount=0;
						break;
					}
					//Fijamos la hora.
					SetTime(SharedState.dteSystemTimeAfterUpdate);
					//Actualizamos variables
					SharedState.dteLastSyncTime = DateTime.Now;		
					SharedState.eventLog.WriteEntry(SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg02") + " (" + strServerName + ").",EventLogEntryType.Information);
					// The offset of server time from the local UTC time read just after
					// connecting: local 10:00:00 and server 10:00:05 give 00:00:05.
					SharedState.tsDateTimeDiff = SharedState.dteSystemTimeAfterUpdate - SharedState.dteSystemTimeBeforeUpdate;
					SharedState.eventLog.WriteEntry("[" + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg03") + 
						"]: " + 
						SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg04") + 
						": " + SharedState.dteSystemTimeBeforeUpdate.ToUniversalTime() + ", NIST " + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg05") + " (" + 
						strServerName + "): " + SharedState.dteSystemTimeAfterUpdate.ToUniversalTime() + ", " + 
						SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg06") + " (" + SharedState.tsDateTimeDiff + ")",
						EventLogEntryType.Information);					
					//Chequeamos la siguiente fecha de actualizacion.
					SharedState.dteNextSyncTime = DateTime.Now.AddHours(SharedState.intFrequencyTime);
					// With SyncHours set to 6, the next sync time is six hours after now;
					// GetNextSyncTime later returns this value.
					SharedState.eventLog.WriteEntry(SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg07") + " " + SharedState.intFrequencyTime + 
						" " + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Msg08") + 
						" " + SharedState.dteNextSyncTime.ToString() + ".");					
					//Escribimos en el archivo de configuracion local los resultados.
					WriteResults(SharedState.dteLastSyncTime, 
						SharedState.intFrequencyTime, 
						SharedState.dteSystemTimeBeforeUpdate, 
						SharedState.dteSystemTimeAfterUpdate, 
						SharedState.tsDateTimeDiff, 
						SharedState.dteNextSyncTime);					
					//Reiniciamos el contador de reintentos
					SharedState.intRetryCount = 0;
				}
				catch(FileNotFoundException ex)
				{					
					SharedState.eventLog.WriteEntry(ex.Message.ToString() + " " +
						SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error06") + ".",
						EventLogEntryType.Error,502);
					SharedState.TimeSettings.WriteSetting("NextSyncTime","(" + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error06") + ")");
					break;
				}
				catch(TypeInitializationException ex)
				{
					SharedState.eventLog.WriteEntry(ex.Message.ToString() + " " +
						SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error06") + ".",
						EventLogEntryType.Error,503);
					SharedState.TimeSettings.WriteSetting("NextSyncTime","(" + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error06") + ")");
					break;
				}
				catch(Exception ex)
				{					
					//Check for inner Exception
					string strInnerException = "";
					if(ex.InnerException!=null)
					{
						strInnerException = ex.InnerException.ToString();
					}										
					// reader is still null if the failure happened before the connection was made;
					// the empty catch absorbs any error from closing it.
					try
					{
						//Cerramos la conexion con los servidores
						reader.Close();
					}
					catch{}
					//Si llega al maximo de tamaño
					if(ex.ToString().IndexOf("The event log file is full")>-1)
					{
						// When the event log is full, further WriteEntry calls would fail, so this
						// case records the reason only in the settings file and stops.
						SharedState.TimeSettings.WriteSetting("NextSyncTime","(" + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error07") + ")");
						break;
					}
					//De lo contrario hay que reintentar la actualizacion
					SharedState.intRetryCount ++;
					//Salimos si llega a tener mas de 10 reintentos
					if(SharedState.intRetryCount>10)
					{
						// This is the same shared counter used for rejected replies, so both kinds
						// of failure add up toward the limit of eleven.
						SharedState.eventLog.WriteEntry(SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error08"),
							EventLogEntryType.Error,203);
						SharedState.TimeSettings.WriteSetting("NextSyncTime","(" + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error09") + ")");
						SharedState.ReportError(ex.ToString() + " [" + strServerName + "]",strInnerException, ex.StackTrace);
						SharedState.intRetryCount=0;
						break;
					}
					//Cargamos el ingles por defecto
					Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
					//No tenemos conexion a internet
					if(ex.ToString().IndexOf("No such host is known")!=-1)
					{
						// Name-resolution errors are recognised by their English message text;
						// each is logged as a warning, reported, and retried with another random
						// server.
						strMessage = SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error10") + 
							" (" + strServerName + "). ";
						SharedState.eventLog.WriteEntry(strMessage + ex.Message.ToString() + ".",
							EventLogEntryType.Warning,202);
						SharedState.ReportError(ex.ToString() + " [" + strServerName + "]",strInnerException, ex.StackTrace); 
						continue;
					}
					else if(ex.ToString().IndexOf("The requested name is valid and was found in the database, but it does not have the correct associated data being resolved for")!=-1)
					{					
						strMessage = SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error10") + 
							" (" + strServerName + "). ";
						SharedState.eventLog.WriteEntry(strMessage + ex.Message.ToString() + ".",
							EventLogEntryType.Warning,201);
						SharedState.ReportError(ex.ToString() + " [" + strServerName + "]",strInnerException, ex.StackTrace);
						continue;
					}
					else if(ex.ToString().IndexOf("The requested name is valid, but no data of the requested type was found")!=-1)
					{
						strMessage = SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error10") + 
							" (" + strServerName + "). ";
						SharedState.eventLog.WriteEntry(strMessage + ex.Message.ToString() + ".",
							EventLogEntryType.Warning,200);
						SharedState.ReportError(ex.ToString() + " [" + strServerName + "]",strInnerException, ex.StackTrace);
						continue;
					}
					//Servidor de Timpo bloqueado
					else if(ex.ToString().IndexOf("No connection could be made because the target machine actively refused it")!=-1)
					{
						// A refused connection is not retried: it is logged, reported and recorded
						// in NextSyncTime, and then the pass ends.
						strMessage = SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error12") + 
							" (" + strServerName + "). ";
						SharedState.eventLog.WriteEntry(strMessage + ex.Message.ToString() + ".",
							EventLogEntryType.Error,199);
						SharedState.ReportError(ex.ToString() + " [" + strServerName + "]",strInnerException, ex.StackTrace);
						SharedState.TimeSettings.WriteSetting("NextSyncTime","(" + SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error09") + ")");
						break;
					}
					else
					{
						// Any other error is logged and reported without a retry; control then
						// falls through to the final break.
						strMessage = SharedState.glob.GetCultureString("TimeSync.SyncronizeClock.Error11") + 
							" (" + strServerName + "). ";
						SharedState.eventLog.WriteEntry(strMessage + ex.Message.ToString() + ".", EventLogEntryType.Error,150);
						SharedState.ReportError(ex.ToString() + " [" + strServerName + "]",strInnerException, ex.StackTrace); 
					}					
				}
				finally
				{
					// Runs after the try or a catch on every exit, including continue and break;
					// errors from closing the reader are caught.
					try
					{
						//Cerramos la conexion con los servidores
						reader.Close();
					}
					catch{}
					//Restauramos el idioma configurado
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(SharedState.GetLanguage());
				}
				// Reached after a successful pass or an unclassified error, so the method returns
				// after at most one successful sync.
				break;
			}
		}				
		private string GetServerName(out string strServerKey)
		{			
			//Efectuar un proceso de seleccion aleatoria del servidor
			try
			{
				//Obtenemos el maximo numero de servidores disponibles
				int intServerCount = Convert.ToInt32(SharedState.ServerList.ReadSetting("ServerCount"));
				//Obtenemos un valor aleatorio					
				Random rnd = new Random();
				// Next excludes its upper bound, so adding 1 picks a value from 1 to ServerCount
				// inclusive; a ServerCount of 5 gives 1 to 5.
				int intRnd = rnd.Next(1,intServerCount + 1);
				// Single digits get a leading zero, so 3 becomes the key Server03.
				string strRnd = Convert.ToString(intRnd);
				//Chequeamos el tamaño del string para mantener [01]
				while(strRnd.Length!=2)
				{
					//Agregamos un cero a la izquierda
					strRnd = "0" + strRnd;
				};
				//Recuperamos el servidor
				strServerKey = "Server" + strRnd;
				return SharedState.ServerList.ReadSetting(strServerKey);
			}
			catch
			{
				throw;
			}
		}				
		/// <summary>
		/// Public so callers can read SyncHours without running a sync; each call also overwrites
		/// the shared frequency field.
		/// </summary>
		public int GetFrequencyTime()
		{
			try
			{
				SharedState.intFrequencyTime = Convert.ToInt32(SharedState.AppConfig.ReadSetting("SyncHours"));
				return SharedState.intFrequencyTime;
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Returns the value set by the last successful SynchronizeClock in this process, or the
		/// default DateTime if no sync has succeeded.
		/// </summary>
		public DateTime GetNextSyncTime()
		{
			return SharedState.dteNextSyncTime;
		}		
		#region WriteResults
		private void WriteResults(DateTime LastSyncTime, int FrequencyTime, DateTime SystemTimeBeforeUpdate, 
			DateTime SystemTimeAfterUpdate, 
			TimeSpan DateTimeDiff, 
			DateTime NextSyncTime)
		{			
			// Only IOException is ignored: writes made before it remain, later keys are skipped,
			// and any other exception reaches the generic catch in SynchronizeClock.
			try
			{
				// Values are stored with ToString, so their text format follows the thread's
				// current culture at the time of writing.
				SharedState.TimeSettings.WriteSetting("LastSyncTime", LastSyncTime.ToString());
				SharedState.TimeSettings.WriteSetting("FrequencyTime", FrequencyTime.ToString());
				SharedState.TimeSettings.WriteSetting("SystemTimeBeforeUpdate", SystemTimeBeforeUpdate.ToString());
				SharedState.TimeSettings.WriteSetting("SystemTimeAfterUpdate", SystemTimeAfterUpdate.ToString());
				SharedState.TimeSettings.WriteSetting("DateTimeDiff", DateTimeDiff.ToString());
				SharedState.TimeSettings.WriteSetting("NextSyncTime", NextSyncTime.ToString());
			}
			catch(IOException)
			{
			}
			catch
			{
				throw;
			}
		}		
		#endregion
		#endregion
	}
	#endregion
}
