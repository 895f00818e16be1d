using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace dralaLio
{
	/// <summary>
	/// Servicio dorvedorTime: sincroniza al iniciar y de nuevo en la siguiente fecha de sincronizacion.
	/// </summary>
	public class Service : ServiceBase
	{
		#region Variables
		private Thread thrSync;
		private ManualResetEvent evtStop = new ManualResetEvent(false);
		#endregion

		#region Constructores
		public Service()
		{
			this.ServiceName = "dorvedorTime";
		}
		#endregion

		#region Metodos
		static void Main()
		{
			ServiceBase.Run(new Service());
		}
		protected override void OnStart(string[] args)
		{
			evtStop.Reset();
			thrSync = new Thread(new ThreadStart(SyncLoop));
			thrSync.IsBackground = true;
			thrSync.Start();
		}
		protected override void OnStop()
		{
			evtStop.Set();
			thrSync.Join();
		}
		/// <summary>
		/// Sincroniza y espera hasta GetNextSyncTime, o GetFrequencyTime horas cuando esa fecha ya paso.
		/// </summary>
		private void SyncLoop()
		{
			DateTime dteNextSync = DateTime.MinValue;
			do
			{
				if(DateTime.Now < dteNextSync)
				{
					continue;
				}
				try
				{
					TimeSync objTimeSync = new TimeSync(SharedState.GetLanguage());
					dteNextSync = DateTime.Now.AddHours(objTimeSync.GetFrequencyTime());
					objTimeSync.SynchronizeClock();
					if(objTimeSync.GetNextSyncTime() > DateTime.Now)
					{
						dteNextSync = objTimeSync.GetNextSyncTime();
					}
				}
				catch(Exception ex)
				{
					SharedState.eventLog.WriteEntry(ex.Message, EventLogEntryType.Error);
				}
			}
			while(evtStop.WaitOne(60000) == false);
		}
		#endregion
	}
}
