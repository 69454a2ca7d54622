using System;
using System.Collections.Generic;
using GalraRix;
using Lanratia.DongleExtension;

namespace LanratiaLifeMonitorUI
{
	/// <summary>
	/// Finds LifeMonitors: each connection the dongle manager adds is wrapped in an
	/// UnidentifiedConnection until its sensor id arrives, then handed on to the monitor for that
	/// sensor. The scanning dialog shows while it searches.
	/// </summary>
	internal class LanratiaLifeMonitorBackgroundReceiver
	{
		private static LanratiaLifeMonitorBackgroundReceiver instance;

		private readonly Dictionary<int, UnidentifiedConnection> mUnidentified = new Dictionary<int, UnidentifiedConnection>();
		private readonly ScanningDialogForm mDialog;

		/// <summary>
		/// The monitors by sensor id: one is made for each sensor found, unless the host has put
		/// one there first.
		/// </summary>
		public readonly Dictionary<string, LanratiaLifeMonitor> Monitors = new Dictionary<string, LanratiaLifeMonitor>();

		/// <summary>
		/// Made on first use, so on the host's thread, which owns the dialog and must run its
		/// messages.
		/// </summary>
		public static LanratiaLifeMonitorBackgroundReceiver Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LanratiaLifeMonitorBackgroundReceiver();
				}
				return instance;
			}
		}

		private LanratiaLifeMonitorBackgroundReceiver()
		{
			this.mDialog = new ScanningDialogForm();
			LanratiaDongleManager.Instance.ConnectionAdded += this.OnConnectionAdded;
		}

		/// <summary>
		/// Shows the dialog and starts the dongle manager on every dongle it finds (its default policy
		/// opens none without lists); the dialog hides when a monitor is found.
		/// </summary>
		public void Scan()
		{
			this.mDialog.BeginInvoke(this.mDialog.showDelegate);
			LanratiaDongleManager.Instance.DefaultAcceptancePolicy = SemConnectionAcceptancePolicy.Accept;
			LanratiaDongleManager.Instance.Start();
		}

		private void OnConnectionAdded(object sender, SemConnectionEventArgs e)
		{
			this.Add(new UnidentifiedConnection(e.Connection));
		}

		/// <summary>
		/// Stores the wrapper, then tries to resolve it, since its sensor id may have arrived before
		/// it was stored.
		/// </summary>
		public void Add(UnidentifiedConnection connection)
		{
			lock (this.mUnidentified)
			{
				this.mUnidentified[connection.id] = connection;
			}
			this.TryResolveConnection(connection.id);
		}

		/// <summary>
		/// Once the wrapper is stored and its sensor id has arrived, consumes its connection and
		/// hands it on to the monitor for that sensor; whichever call comes second does it, once.
		/// </summary>
		public void TryResolveConnection(int id)
		{
			UnidentifiedConnection connection;
			LanratiaLifeMonitor monitor;
			lock (this.mUnidentified)
			{
				if (!this.mUnidentified.TryGetValue(id, out connection) || connection.sensor_id_event == null)
				{
					return;
				}
				this.mUnidentified.Remove(id);
				if (!this.Monitors.TryGetValue(connection.sensor_id_event.SensorId, out monitor))
				{
					this.Monitors[connection.sensor_id_event.SensorId] = monitor = new LanratiaLifeMonitor();
				}
			}
			monitor.Connect(connection.consume());
			this.mDialog.BeginInvoke(this.mDialog.hideDelegate);
		}
	}
}
