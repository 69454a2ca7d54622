/*
 * Runs one serial-attached Bluetooth dongle server. It opens the port, reassembles framed traffic
 * and splits it between the server's own command channel (address 255) and per-sensor
 * DongleConnection objects keyed by a one-byte address. OnSerialDataReceived decodes frames, and
 * OnDataReceived parses the server's text lines into name caches, inquiry counts and pairing and
 * link-key progress, updating the shared connections and sensorNames maps under connectionsLock. A
 * five-second timer watches idle time, state timeouts, silent addresses and the inquiry deadline,
 * while TryAcquireSensor, which is not called within this class, decides when to pair the next
 * sensor offered by the dongle manager. Connect must run before any traffic flows, and
 * DisconnectCore tears everything down once, whether it is reached from the timer, from a read
 * failure or from ChangeState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using GalraRix;
namespace App.Interop
{
	/// <summary>
	/// One instance per server. Its state is touched by the port's data callback, the timer
	/// callback and outside callers, so the maps and handler fields use locks or Interlocked.
	/// </summary>
	internal sealed class SensorSession
	{
		private string deviceName;
		/// <summary>
		/// Shared by every session: it maps an address string to its advertised name, and each
		/// access locks the dictionary itself. It is filled from #ADDR and #NAME replies and
		/// CacheNames, and read when a #DEVICECOUNT line lists an address.
		/// </summary>
		private static Dictionary<string, string> knownNames = new Dictionary<string, string>();
		/// <summary>
		/// Number passed to SiUsbSerialPort.Open; Connect sets it to uint.MaxValue once the port is
		/// open.
		/// </summary>
		private uint serverNumber = uint.MaxValue;
		private Timer timer;
		private Lanratia.DongleExtension.LanratiaDongleManager dongleManager;
		/// <summary>
		/// Count of bytes kept in pendingBuffer from the last read (an incomplete frame or the last
		/// few unscanned bytes). They are copied to the front of receiveBuffer on the next read.
		/// </summary>
		private int pendingLength;
		/// <summary>
		/// Set while a pairing exchange or a #DD is in flight, and cleared by #CONNECT and by
		/// #LINKKEY code 0. TryAcquireSensor consumes one set flag by clearing it and returning
		/// true instead of starting a new pairing.
		/// </summary>
		private bool pairingBusy;
		/// <summary>
		/// Raised in DisconnectCore after disconnectHandlers, and only when a port was actually
		/// closed.
		/// </summary>
		private EventHandler closedHandlers;
		/// <summary>
		/// Bytes read since TryAcquireSensor last sampled it; updated with Interlocked because the
		/// reads and the sampler run independently.
		/// </summary>
		private long receivedBytes;
		private SiUsbSerialPort port;
		/// <summary>
		/// Addresses that were named but had no connection at the previous stale check; null when
		/// there were none.
		/// </summary>
		private List<byte> silentAddresses;
		private EventHandler<SemIdleConnectionEventArgs> idleHandlers;
		/// <summary>
		/// 1 while DisconnectCore is running; used as an Interlocked guard.
		/// </summary>
		private int disconnecting;
		private EventHandler<SemDataReceivedEventArgs> dataHandlers;
		/// <summary>
		/// Devices still expected in the current inquiry. A two-part #DEVICECOUNT reply sets it and
		/// each reported device decrements it; zero or below ends the inquiry.
		/// </summary>
		private int deviceCounter;
		/// <summary>
		/// #LINKKEY code 18 or 19 failures counted while no connection exists; #CONNECT resets it.
		/// </summary>
		private int linkKeyErrors;
		/// <summary>
		/// Sensor picked by TryAcquireSensor for pairing; it names #LINKKEY replies for an address
		/// not yet in sensorNames.
		/// </summary>
		private LanratiaBluetoothSensorInfo candidateSensor;
		/// <summary>
		/// Byte count of the previous sample; together with previousReceivedBytes it lets traffic
		/// be judged on the peak of the last three samples.
		/// </summary>
		private long lastReceivedBytes;
		private long previousReceivedBytes;
		/// <summary>
		/// Consecutive samples with medium traffic; see TryAcquireSensor.
		/// </summary>
		private byte busyRounds;
		/// <summary>
		/// Pairing requests sent since the last #LINKKEY or #CONNECT; more than four abandons the
		/// candidate.
		/// </summary>
		private int pairingAttempts;
		/// <summary>
		/// UTC time at which the timer ends a running inquiry. It is null when no inquiry runs,
		/// which is also what lets TryAcquireSensor go on to pair.
		/// </summary>
		private DateTime? inquiryDeadline;
		private EventHandler<LanratiaBluetoothInfoEventArgs> sensorInfoHandlers;
		private EventHandler disconnectHandlers;
		/// <summary>
		/// Environment.TickCount at the last real state change; the timer measures the Connecting
		/// and Inquiry timeouts from it.
		/// </summary>
		private int stateChangedTick;
		private SemDeviceConnectionState state;
		private EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> stateChangedHandlers;
		private EventHandler<ConnectionStateEventArgs> wrapStateHandlers;
		/// <summary>
		/// Serializes writes to the port so frames sent from different threads do not interleave.
		/// </summary>
		private object sendLock = new object();
		/// <summary>
		/// Guards changes to connections and sensorNames and the snapshots taken from them.
		/// </summary>
		private object connectionsLock = new object();
		/// <summary>
		/// Per address, the time before which a frame from that address must not create a new
		/// connection; set to two seconds after a drop.
		/// </summary>
		private Dictionary<byte, DateTime> requestDelays = new Dictionary<byte, DateTime>();
		/// <summary>
		/// Working buffer reused by every read. Frames are decoded in place and handlers receive
		/// slices of it, so a slice is overwritten by the next read.
		/// </summary>
		private byte[] receiveBuffer = new byte[65535];
		/// <summary>
		/// Tick of the last data callback, whether or not a frame was found; drives the 20-second
		/// no-data rule.
		/// </summary>
		private int lastReceiveTick = Environment.TickCount;
		/// <summary>
		/// Tick of the last frame whose trailer checked out; drives the 20-second inactive-scan
		/// rule.
		/// </summary>
		private int lastFrameTick = Environment.TickCount;
		/// <summary>
		/// 1029 bytes always hold a partial frame: the longest frame is 4 header bytes, 1023
		/// payload bytes and 1 trailer byte, 1028 in all.
		/// </summary>
		private byte[] pendingBuffer = new byte[1029];
		private object receiveLock = new object();
		/// <summary>
		/// Timer ticks left before the next stale-address check; it is reset to 4, so the check
		/// runs every fifth tick.
		/// </summary>
		private int staleCheckCountdown = 4;
		/// <summary>
		/// Active per-sensor connections keyed by the one-byte address used in frames.
		/// </summary>
		private Dictionary<byte, DongleConnection> connections = new Dictionary<byte, DongleConnection>();
		private StringBuilder lineBuffer = new StringBuilder();
		/// <summary>
		/// Per address, the uppercased string reported by #CONNECT or #SUMMARY. ResolveSensorName
		/// maps it through the manager, and DropSensorByAddress compares it with an address. At
		/// seven entries TryAcquireSensor stops pairing.
		/// </summary>
		private Dictionary<byte, string> sensorNames = new Dictionary<byte, string>();
		private readonly char[] spaceSeparator = new char[]
		{
			' '
		};
		private readonly char[] lineSeparators = new char[]
		{
			'\r',
			'\n'
		};
		/// <summary>
		/// Stores the name, port number and manager, then enters Connecting; no handlers can be
		/// attached yet, so nobody sees this first change. The port is not opened until Connect.
		/// </summary>
		public SensorSession(uint serverNumber, string deviceName, Lanratia.DongleExtension.LanratiaDongleManager manager)
		{
			SetDeviceName(deviceName);
			this.serverNumber = serverNumber;
			SetDongleManager(manager);
			ChangeState(SemDeviceConnectionState.Connecting);
		}
		public string GetDeviceName()
		{
			return this.deviceName;
		}
		public void SetDeviceName(string name)
		{
			this.deviceName = name;
		}
		internal Lanratia.DongleExtension.LanratiaDongleManager GetDongleManager()
		{
			return this.dongleManager;
		}
		private void SetDongleManager(Lanratia.DongleExtension.LanratiaDongleManager manager)
		{
			this.dongleManager = manager;
		}
		/// <summary>
		/// Merges names into the shared cache with lowercased keys. The lock is taken per entry, so
		/// other sessions may write between entries.
		/// </summary>
		internal static void CacheNames(Dictionary<string, string> names)
		{
			foreach (KeyValuePair<string, string> keyValuePair in names)
			{
				lock (SensorSession.knownNames)
				{
					SensorSession.knownNames[keyValuePair.Key.ToLowerInvariant()] = keyValuePair.Value;
				}
			}
		}
		/// <summary>
		/// Lock-free add: combine with the current list and publish with CompareExchange, retrying
		/// if another thread replaced the field in between, so concurrent adds are not lost. Every
		/// Add/Remove pair in this class uses the same loop.
		/// </summary>
		public void AddClosedHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.closedHandlers;
			EventHandler previous;
			do
			{
				previous = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.closedHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// Same retry loop built on Delegate.Remove; removing a handler that was never added leaves
		/// the list unchanged.
		/// </summary>
		public void RemoveClosedHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.closedHandlers;
			EventHandler previous;
			do
			{
				previous = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.closedHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// Used by the #LINKKEY handler so key errors are counted only while no sensor is
		/// connected.
		/// </summary>
		public int GetConnectionCount()
		{
			return this.connections.Count;
		}
		/// <summary>
		/// Handles each data notification from the port. It reads what is available after any
		/// carried-over bytes, then scans for frames laid out as 191, address, length-high byte
		/// (upper six bits zero, lower two bits used), length-low byte, payload, and a trailer
		/// equal to address XOR 255. Holding receiveLock keeps the read and the carry-over buffer
		/// consistent.
		/// </summary>
		private void OnSerialDataReceived(object sender, EventArgs e)
		{
			// Updated before any check, so the timer's no-data rule also counts reads that yield
			// no frame.
			this.lastReceiveTick = Environment.TickCount;
			lock (this.receiveLock)
			{
				byte[] buffer = this.receiveBuffer;
				int length;
				try
				{
					length = this.port.GetBytesAvailable();
					if (length < 1)
					{
						return;
					}
					// Carried-over bytes go first, so a frame split across two reads is scanned as
					// one.
					if (this.pendingLength > 0)
					{
						Buffer.BlockCopy(this.pendingBuffer, 0, buffer, 0, this.pendingLength);
					}
					length = this.port.Read(buffer, this.pendingLength, length);
					try
					{
						Interlocked.Add(ref this.receivedBytes, length);
					}
					catch (OverflowException)
					{
						Interlocked.Exchange(ref this.receivedBytes, 0L);
					}
					// From here length counts the carried-over bytes plus the new ones, all at the
					// front of buffer.
					length += this.pendingLength;
					this.pendingLength = 0;
					DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnectionRawData, string.Concat(new object[]
					{
						"DongleLanratia.ServerConnection.ReceiveDataHandler Server ",
						this.GetDeviceName(),
						" bufferedReceivedDataLength ",
						length,
						" Data ",
						Encoding.ASCII.GetString(buffer, 0, length),
						" [END]"
					}));
				}
				catch (TimeoutException)
				{
					// A timeout thrown by Read leaves pendingLength as it was, so carried-over
					// bytes survive until the next callback.
					DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnectionRawData, "DongleLanratia.ServerConnection.ReceiveDataHandler Server " + this.GetDeviceName() + " Thread receive timeout is over");
					return;
				}
				catch
				{
					// Any other read failure tears the whole session down without dropping
					// sensors.
					this.DisconnectCore(false);
					return;
				}
				int position = 0;
				// Stopping two bytes short of the end keeps buffer[position + 2] within the bytes
				// read.
				int scanEnd = length - 2;
				while (position < scanEnd)
				{
					// A candidate frame start: the marker byte followed, after the address, by a
					// length-high byte whose top six bits are zero. Anything else is skipped one
					// byte at a time.
					if (buffer[position] == 191 && (buffer[position + 2] & 252) == 0)
					{
						byte deviceAddress = buffer[position + 1];
						// Ten-bit payload length. For example, length bytes 0x01 and 0x02 give (1
						// << 8) + 2 = 258, so the trailer sits at position + 262.
						int payloadLength = ((buffer[position + 2] & 3) << 8) + buffer[position + 3];
						int frameEnd = position + 4 + payloadLength;
						// The trailer must lie inside the bytes read; otherwise the frame is
						// incomplete and is kept for the next read.
						if (frameEnd < length)
						{
							// Trailer check: for address 3 the trailer must be 252. A mismatch
							// means the marker byte was a false match, so scanning resumes one
							// byte later.
							if (buffer[frameEnd] == (deviceAddress ^ byte.MaxValue))
							{
								this.lastFrameTick = Environment.TickCount;
								// Address 255 carries the server's own text replies.
								if (deviceAddress == 255)
								{
									this.OnDataReceived(new SemDataReceivedEventArgs
									{
										Data = buffer,
										Offset = position + 4,
										Count = payloadLength
									});
								}
								else
								{
									DongleConnection connection;
									// An unknown address gets a connection on its first valid
									// frame, unless a recent drop left an unexpired requestDelays
									// entry; in that case the frame is discarded.
									if (!connections.TryGetValue(deviceAddress, out connection))
									{
										// 在未被识别的情况下预检查BT Sensor列表中的设备地址。
										DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection,
											$"device {deviceAddress} is not connected, checking list."
										);
										DateTime requestDelay;
										if (!requestDelays.TryGetValue(deviceAddress, out requestDelay) || requestDelay < DateTime.Now)
										{
											// 没有在请求延时列表中，或者已经超时，重新请求连接该设备。
											connection = new DongleConnection(this);
											connection.ConnectionClosed += this.OnConnectionClosed;
											// Checked again under the lock. If another thread
											// registered this address meanwhile, the new
											// connection is closed and the registered one receives
											// the frame.
											lock (connectionsLock)
											{
												if (connections.ContainsKey(deviceAddress))
												{
													var logger = this.GetDongleManager().LogHandler;
													if (logger != null)
													{
														logger.Log("Found same deviceAddress is connected.");
													}
													connection.Close();
													connection = null;
													connections.TryGetValue(deviceAddress, out connection);
												}
												else
												{
													connections.Add(deviceAddress, connection);
												}
											}
											// TryGetValue leaves requestDelay at DateTime.MinValue
											// when there was no entry, so this removes only an
											// expired delay entry.
											if (requestDelay > DateTime.MinValue)
											{
												requestDelays.Remove(deviceAddress);
											}
											// In the duplicate case this passes the already
											// registered connection to the manager.
											this.GetDongleManager().AddConnection(connection);
											string sensorName;
											// A stored name here means the server had already
											// reported this sensor through #CONNECT or #SUMMARY
											// before its first frame arrived.
											if (sensorNames.TryGetValue(deviceAddress, out sensorName))
											{
												this.GetDongleManager().ReportDiagnostic(this.ResolveSensorName(sensorName), SemConnectionDiagnosticsStatus.NameAlreadyPresent, "Server is already connecting this sensor.", this.GetDeviceName());
											}
										}
									}
									if (connection != null)
									{
										connection.RaiseDataReceived(buffer, position + 4, payloadLength);
									}
								}
								// Continue right after the trailer.
								position = frameEnd + 1;
							}
							else
							{
								position++;
							}
						}
						else
						{
							// Incomplete frame: keep everything from position to the end. If 1029
							// or more bytes remain, only the last 1029 are kept; for example, 1500
							// remaining bytes move position forward by 471.
							this.pendingLength = length - position;
							if (this.pendingLength >= 1029)
							{
								position += this.pendingLength - 1029;
								this.pendingLength = 1029;
							}
							Buffer.BlockCopy(buffer, position, this.pendingBuffer, 0, this.pendingLength);
							// Ends the scan; the kept bytes are scanned again on the next read.
							position = length;
						}
					}
					else
					{
						position++;
					}
				}
				// Keeps the last one or two bytes the loop never examined, so a marker at the very
				// end of a read is not lost.
				int remaining = length - position;
				if (remaining > 0)
				{
					this.pendingLength = remaining;
					if (this.pendingLength >= 1029)
					{
						position += this.pendingLength - 1029;
						this.pendingLength = 1029;
					}
					Buffer.BlockCopy(buffer, position, this.pendingBuffer, 0, this.pendingLength);
					position = length;
				}
			}
		}
		/// <summary>
		/// Called when a per-sensor connection reports that it closed. It unsubscribes and, if the
		/// connection is still registered, drops it through DropConnection, which also sends #DD
		/// for its address.
		/// </summary>
		private void OnConnectionClosed(object sender, EventArgs e)
		{
			DongleConnection connection = sender as DongleConnection;
			connection.ConnectionClosed -= OnConnectionClosed;
			KeyValuePair<byte, DongleConnection> pair;
			lock (this.connectionsLock)
			{
				pair = (from conn in connections
					   where conn.Value == connection
					   select conn).FirstOrDefault();
			}
			if (pair.Value != null)
			{
				this.DropConnection(pair.Value);
			}
		}
		/// <summary>
		/// Opens the port and starts the handshake: it writes a raw, unframed #BT? line, then a
		/// framed status query. The server's BT? reply, handled in OnDataReceived, moves the
		/// session to Connected. If the port cannot be opened it returns false, leaving the state
		/// at Connecting with no timer running.
		/// </summary>
		public bool Connect()
		{
			bool result;
			this.ChangeState(SemDeviceConnectionState.Connecting);
			try
			{
				this.port = SiUsbSerialPort.Open(this.serverNumber, this.GetDeviceName());
				if (this.port == null)
				{
					return false;
				}
				this.serverNumber = uint.MaxValue;
				this.port.AddDataReceived(new EventHandler(this.OnSerialDataReceived));
				lock (this.sendLock)
				{
					this.port.Write("\r\n#BT?\r\n");
				}
				this.SendStatusQuery();
				// All clocks restart here, so the first timer tick, five seconds later, does not
				// count timeouts from construction.
				this.lastFrameTick = Environment.TickCount;
				this.lastReceiveTick = Environment.TickCount;
				this.stateChangedTick = Environment.TickCount;
				// First tick after 5 s, then every 5 s; DisconnectCore disposes it.
				this.timer = new Timer(new TimerCallback(this.OnTimerTick), null, 5000, 5000);
				result = true;
			}
			catch
			{
				// Cleanup failures are swallowed; the caller only sees false.
				try
				{
					if (this.port.IsWorkerAlive())
					{
						this.DisconnectCore(false);
					}
				}
				catch
				{
				}
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Runs every five seconds on a timer thread. In Connecting, between 10 and 15 s after the
		/// state change it re-sends the status query, and past 15 s it raises ConnectTimeout15s.
		/// Idle handlers can veto each disconnect by clearing DisconnectDevice.
		/// </summary>
		private void OnTimerTick(object timerState)
		{
			if (this.GetDeviceState() == SemDeviceConnectionState.Disconnected)
			{
				return;
			}
			try
			{
				int tickCount = Environment.TickCount;
				// Tick differences use int subtraction, which stays correct across the TickCount
				// wrap-around under default unchecked arithmetic.
				int idleTime = tickCount - this.lastReceiveTick;
				if (idleTime >= 20000)
				{
					// 从上一次接到数据算起，超过了20秒以上没有收到数据，
					if (this.RaiseIdle(SemIdleConnectionEventArgs.SemIdleReason.NoData20s, idleTime))
					{
						this.Disconnect(true);
					}
				}
				else if (idleTime >= 5000)
				{
					// Between 5 and 20 s of silence the server is polled again.
					this.SendStatusQuery();
				}
				int sinceStateChange = tickCount - this.stateChangedTick;
				SemDeviceConnectionState semDeviceConnectionState = this.GetDeviceState();
				if (semDeviceConnectionState == SemDeviceConnectionState.Connecting)
				{
					// 大约15秒为超时。
					if (sinceStateChange > 15000)
					{
						if (this.RaiseIdle(SemIdleConnectionEventArgs.SemIdleReason.ConnectTimeout15s, sinceStateChange))
						{
							Disconnect(true);
						}
						// Returning here also skips the stale-address and inquiry-deadline checks
						// for this tick.
						return;
					}
					if (sinceStateChange > 10000)
					{
						SendStatusQuery();
						return;
					}
				}
				else if (semDeviceConnectionState == SemDeviceConnectionState.Inquiry && sinceStateChange > 15000)
				{
					if (this.RaiseIdle(SemIdleConnectionEventArgs.SemIdleReason.ConnectTimeout15s, sinceStateChange))
					{
						this.Disconnect(true);
					}
					return;
				}
				int sinceLastFrame = tickCount - lastFrameTick;
				// A Connected session needs valid frames, not just bytes: 20 s without a frame
				// counts as an inactive scan even if bytes keep arriving.
				if (sinceLastFrame >= 20000 && GetDeviceState() == SemDeviceConnectionState.Connected &&
					RaiseIdle(SemIdleConnectionEventArgs.SemIdleReason.ScanInactive20s, sinceLastFrame))
				{
					GetDongleManager().ReportDiagnostic("Server-" + GetDeviceName() + "-Server", SemConnectionDiagnosticsStatus.Dropout, "Server Scan is inactive over 20 secs");
					Disconnect(true);
				}
			}
			catch
			{
			}
			// Runs even when the checks above threw, because their exceptions are swallowed.
			if (GetDeviceState() == SemDeviceConnectionState.Connected)
			{
				if (this.staleCheckCountdown <= 0)
				{
					this.staleCheckCountdown = 4;
					// Addresses that were named by #CONNECT or #SUMMARY but never produced a
					// frame. An address is dropped only if it appears in two checks in a row,
					// about 25 seconds apart. One missed check is tolerated.
					// Taken under connectionsLock, which every change to either map holds, as the
					// receive thread may change them meanwhile.
					List<byte> addrs;
					lock (this.connectionsLock)
					{
						addrs = this.sensorNames.Keys.Except(this.connections.Keys).ToList<byte>();
					}
					if (addrs.Count() == 0)
					{
						silentAddresses = null;
					}
					else
					{
						if (silentAddresses == null)
						{
							this.silentAddresses = addrs.ToList<byte>();
						}
						else
						{
							// Example: the first check finds {2, 5} and the next finds {5, 6}.
							// Only 5 is dropped, with #DD, and {5, 6} becomes the new list.
							foreach (byte item in silentAddresses.Intersect(addrs))
							{
								this.DropAddress(item, true);
							}
							this.silentAddresses = addrs.ToList<byte>();
						}
					}
				}
				else
				{
					this.staleCheckCountdown--;
				}
			}
			try
			{
				// The inquiry deadline is in UTC, set by DiscoverDevices and extended by each #ADDR
				// reply. When it passes, the inquiry is ended as if the device count had run out.
				if (this.inquiryDeadline != null && this.inquiryDeadline.Value < DateTime.UtcNow)
				{
					EndInquiry();
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Handlers consulted by RaiseIdle; any of them may veto a timer-driven disconnect.
		/// </summary>
		public void AddIdleHandler(EventHandler<SemIdleConnectionEventArgs> handler)
		{
			EventHandler<SemIdleConnectionEventArgs> eventHandler = idleHandlers;
			EventHandler<SemIdleConnectionEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<SemIdleConnectionEventArgs> value =
					(EventHandler<SemIdleConnectionEventArgs>)Delegate.Combine(previous, handler);
				eventHandler = Interlocked.CompareExchange(ref idleHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		public void RemoveIdleHandler(EventHandler<SemIdleConnectionEventArgs> handler)
		{
			EventHandler<SemIdleConnectionEventArgs> eventHandler = idleHandlers;
			EventHandler<SemIdleConnectionEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<SemIdleConnectionEventArgs> value =
					(EventHandler<SemIdleConnectionEventArgs>)Delegate.Remove(previous, handler);
				eventHandler = Interlocked.CompareExchange(ref idleHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// Asks the idle handlers whether to disconnect. The default is true, so with no handlers
		/// every idle condition disconnects. All handlers share one args object, so the last one to
		/// set DisconnectDevice decides.
		/// </summary>
		private bool RaiseIdle(SemIdleConnectionEventArgs.SemIdleReason reason, long idleTime)
		{
			bool disconnectDevice = true;
			EventHandler<SemIdleConnectionEventArgs> eventHandler = this.idleHandlers;
			if (eventHandler != null)
			{
				SemIdleConnectionEventArgs semIdleConnectionEventArgs = new SemIdleConnectionEventArgs();
				semIdleConnectionEventArgs.DisconnectDevice = true;
				semIdleConnectionEventArgs.Reason = reason;
				semIdleConnectionEventArgs.TimeIdle = idleTime;
				eventHandler(this, semIdleConnectionEventArgs);
				disconnectDevice = semIdleConnectionEventArgs.DisconnectDevice;
			}
			DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, string.Concat(new object[]
			{
				"DongleLanratia.ServerConnection.SemIdleConnectionCheck Server ",
				this.GetDeviceName(),
				" Reason ",
				reason,
				" idleTime ",
				idleTime,
				" result: ",
				disconnectDevice.ToString()
			}));
			return disconnectDevice;
		}
		/// <summary>
		/// Sends a fixed server command on address 255; the timer and Connect use it to poll the
		/// server.
		/// </summary>
		private void SendStatusQuery()
		{
			this.SendCommand(StringTable.GetString(-1843113269));
		}
		/// <summary>
		/// With dropSensors true, DisconnectCore first drops every connected address with #DD and
		/// restarts the inquiry.
		/// </summary>
		public void Disconnect(bool dropSensors)
		{
			this.DisconnectCore(dropSensors);
		}
		///<summary>
		///彻底断开和一个Server的连接。
		///</summary>
		private void DisconnectCore(bool dropSensors)
		{
			// Exchange makes the first caller win and turns later or re-entrant calls into no-ops.
			// This matters because ChangeState(Disconnected), called below, calls Disconnect
			// again. A session already Disconnected returns before taking the guard, so the guard
			// is always given back in the finally below.
			if (this.GetDeviceState() == SemDeviceConnectionState.Disconnected || Interlocked.Exchange(ref this.disconnecting, 1) > 0)
			{
				return;
			}

			if (dropSensors)
			{
				try
				{
					// A copy of the keys is taken because DropAddress removes entries from the
					// dictionary while this loop runs; it is taken under connectionsLock, as the
					// receive thread may add one meanwhile.
					List<byte> addresses;
					lock (this.connectionsLock)
					{
						addresses = this.connections.Keys.ToList<byte>();
					}
					foreach (byte address in addresses)
					{
						this.DropAddress(address, true);
					}
					this.StartInquiry(false);
				}
				catch
				{
				}
			}
			// The port field is cleared atomically, so SendFrame finds no port while teardown
			// runs.
			SiUsbSerialPort serialPort = Interlocked.Exchange(ref this.port, null);
			try
			{
				bool closed = false;
				if (serialPort != null)
				{
					DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection,
						$"Disconnecting. Server {this.GetDeviceName()}");
					if (this.timer != null)
					{
						this.timer.Dispose();
						this.timer = null;
					}
					serialPort.RemoveDataReceived(new EventHandler(this.OnSerialDataReceived));
					if (serialPort.IsWorkerAlive())
					{
						serialPort.Release(this.GetDeviceState() == SemDeviceConnectionState.Connected);
					}
					serialPort = null;
					closed = true;
				}
				// The dropout is reported whether or not a port was open.
				this.GetDongleManager().ReportDiagnostic("Server-" + this.GetDeviceName() + "-Server", SemConnectionDiagnosticsStatus.Dropout, StringTable.GetString(-1843113237));
				// Handlers and the Disconnected state change follow only an actual close, so a
				// later call after the port is gone raises nothing.
				if (closed)
				{
					EventHandler eventHandler = this.disconnectHandlers;
					if (eventHandler != null)
					{
						eventHandler(this, EventArgs.Empty);
					}
					EventHandler eventHandler2 = this.closedHandlers;
					if (eventHandler2 != null)
					{
						eventHandler2(this, new EventArgs());
					}
					this.ChangeState(SemDeviceConnectionState.Disconnected);
				}
			}
			catch (Exception exception)
			{
				var l = this.GetDongleManager().LogHandler;
				if (l != null)
				{
					l.Log($"Error stopping session for {this.GetDeviceName()}: {exception.Message}");
				}
			}
			finally
			{
				// If teardown threw before the port was released, the port is put back. After a
				// normal close serialPort is null, so port stays null.
				this.disconnecting = 0;
				this.port = serialPort;
			}
		}
		/// <summary>
		/// Sends on behalf of a per-sensor connection: it finds the connection's address by
		/// reference and returns false if the connection is not registered.
		/// </summary>
		public bool SendToConnection(string command, DongleConnection connection)
		{
			KeyValuePair<byte, DongleConnection> keyValuePair;
			lock (this.connectionsLock)
			{
				keyValuePair = (from conn in connections
								where conn.Value == connection
								select conn).FirstOrDefault();
			}
			return keyValuePair.Value != null && this.SendFrame(command, keyValuePair.Key);
		}
		/// <summary>
		/// Commands for the server itself use address 255, the same address the receive loop treats
		/// as the server.
		/// </summary>
		protected bool SendCommand(string command)
		{
			return this.SendFrame(command, byte.MaxValue);
		}
		/// <summary>
		/// Builds one frame: 191, address, length high and low bytes, the ASCII payload, then
		/// address XOR 255. For example, "#BT?" to address 255 gives 9 bytes: 191, 255, 0, 4, the
		/// four characters, 0. Returns true only when the bytes were written to a live port.
		/// </summary>
		private bool SendFrame(string command, byte address)
		{
			bool result = false;
			int length = command.Length;
			// An empty command sends nothing but counts as success.
			if (length == 0)
			{
				return true;
			}
			// Commands are cut to 99 characters, so the length-high byte written below is always
			// 0.
			if (length >= 99)
			{
				command = command.Remove(99);
				length = 99;
			}
			byte[] bytes = null;
			try
			{
				bytes = Encoding.ASCII.GetBytes(command);
			}
			catch (Exception exception)
			{
				DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, "DongleLanratia.ServerConnection.SendData Server Exception: " + exception.Message + " with " + command);
			}
			if (bytes == null || bytes.Length == 0)
			{
				return false;
			}
			// Encoding.ASCII gives one byte per character, so length also counts the payload
			// bytes.
			int frameLength = length + 5;
			byte[] frame = new byte[frameLength];
			frame[0] = 191;
			frame[1] = address;
			frame[2] = (byte)(length >> 8);
			frame[3] = (byte)length;
			Buffer.BlockCopy(bytes, 0, frame, 4, length);
			frame[frameLength - 1] = (byte)(address ^ 255);
			try
			{
				lock (this.sendLock)
				{
					if (this.port != null && this.port.IsWorkerAlive())
					{
						this.port.WriteBytes(frame, (uint)frameLength);
						result = true;
					}
				}
			}
			catch (Exception exception)
			{
				DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, StringTable.GetString(-1843113575) + exception.Message + " with " + command);
			}
			return result;
		}
		/// <summary>
		/// Drops a connection found by reference. It reports the dropout if a non-blank name is
		/// stored, sends #DD with the decimal address, delays reconnection by two seconds, then
		/// removes the address from both maps.
		/// </summary>
		internal void DropConnection(DongleConnection connection)
		{
			KeyValuePair<byte, DongleConnection> keyValuePair;
			lock (this.connectionsLock)
			{
				keyValuePair = (from conn in connections
				where conn.Value == connection
				select conn).FirstOrDefault();
			}
			if (keyValuePair.Value != null)
			{
				string sensorName;
				if (this.sensorNames.TryGetValue(keyValuePair.Key, out sensorName) && !string.IsNullOrEmpty(sensorName.Trim()))
				{
					this.GetDongleManager().ReportDiagnostic(this.ResolveSensorName(sensorName), SemConnectionDiagnosticsStatus.Dropout, "Connection with sensor has been closed.", this.GetDeviceName());
				}
				this.pairingBusy = true;
				this.SendCommand("\r\n#DD " + keyValuePair.Key);
				this.requestDelays.Add(keyValuePair.Key, DateTime.Now.AddSeconds(2.0));
				lock (this.connectionsLock)
				{
					this.connections.Remove(keyValuePair.Key);
					this.sensorNames.Remove(keyValuePair.Key);
				}
			}
		}
		/// <summary>
		/// Drops by the sensor's address without brackets, the form stored in sensorNames.
		/// </summary>
		internal void DropSensor(LanratiaBluetoothSensorInfo sensor)
		{
			this.DropSensorByAddress(sensor.AddressNoBrackets, sensor.Name);
		}
		/// <summary>
		/// Finds the address whose sensorNames value equals the given string, sends #DD, delays
		/// reconnection, removes both entries and closes the connection. The dropout is reported
		/// even when no entry matched, under name or, if name is null, under the resolved address.
		/// </summary>
		internal void DropSensorByAddress(string address, string name)
		{
			KeyValuePair<byte, string> keyValuePair;
			lock (this.connectionsLock)
			{
				keyValuePair = (from entry in this.sensorNames
					where entry.Value == address
					select entry).FirstOrDefault<KeyValuePair<byte, string>>();
			}
			if (keyValuePair.Value != null)
			{
				this.pairingBusy = true;
				this.SendCommand("\r\n#DD " + keyValuePair.Key);
				// The stale-address check may have left a delay entry for this address; it is
				// renewed, as DropAddress does.
				this.requestDelays[keyValuePair.Key] = DateTime.Now.AddSeconds(2.0);
				DongleConnection connection;
				this.connections.TryGetValue(keyValuePair.Key, out connection);
				lock (this.connectionsLock)
				{
					this.connections.Remove(keyValuePair.Key);
					this.sensorNames.Remove(keyValuePair.Key);
				}
				try
				{
					if (connection != null)
					{
						connection.Close();
					}
				}
				catch
				{
				}
			}
			this.GetDongleManager().ReportDiagnostic((name ?? this.ResolveSensorName(address)), SemConnectionDiagnosticsStatus.Dropout, "Connection with sensor has been closed.", this.GetDeviceName());
		}
		/// <summary>
		/// Drops one address whether or not a connection exists. sendDisconnect is false for
		/// #LINKKEY code 21, where no #DD is sent. The two-second delay keeps the receive loop from
		/// reopening the address at once. The connection leaves the map before Close, so if closing
		/// raises ConnectionClosed, OnConnectionClosed finds nothing to drop.
		/// </summary>
		private void DropAddress(byte address, bool sendDisconnect)
		{
			string sensorName;
			if (this.sensorNames.TryGetValue(address, out sensorName) && !string.IsNullOrEmpty(sensorName.Trim()))
			{
				this.GetDongleManager().ReportDiagnostic(this.ResolveSensorName(sensorName), SemConnectionDiagnosticsStatus.Dropout, "Connection with sensor has been closed.", this.GetDeviceName());
			}
			lock (this.connectionsLock)
			{
				this.sensorNames.Remove(address);
			}
			this.pairingBusy = true;
			if (sendDisconnect)
			{
				this.SendCommand("\r\n#DD " + address);
			}
			this.requestDelays[address] = DateTime.Now.AddSeconds(2.0);
			DongleConnection connection;
			this.connections.TryGetValue(address, out connection);
			lock (this.connectionsLock)
			{
				this.connections.Remove(address);
			}
			try
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Data handlers receive every server (address 255) payload once its lines have been
		/// handled.
		/// </summary>
		protected void AddDataHandler(EventHandler<SemDataReceivedEventArgs> handler)
		{
			EventHandler<SemDataReceivedEventArgs> eventHandler = this.dataHandlers;
			EventHandler<SemDataReceivedEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<SemDataReceivedEventArgs> value = (EventHandler<SemDataReceivedEventArgs>)Delegate.Combine(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<SemDataReceivedEventArgs>>(ref this.dataHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		protected void RemoveDataHandler(EventHandler<SemDataReceivedEventArgs> handler)
		{
			EventHandler<SemDataReceivedEventArgs> eventHandler = this.dataHandlers;
			EventHandler<SemDataReceivedEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<SemDataReceivedEventArgs> value = (EventHandler<SemDataReceivedEventArgs>)Delegate.Remove(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<SemDataReceivedEventArgs>>(ref this.dataHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// Handles one server payload. It splits the payload into non-empty lines, handles each by
		/// its prefix, then passes the raw slice to the data handlers. The handler list is read
		/// before parsing, so a handler added during parsing is not called for this payload.
		/// </summary>
		protected void OnDataReceived(SemDataReceivedEventArgs args)
		{
			EventHandler<SemDataReceivedEventArgs> eventHandler = this.dataHandlers;
			string[] lines = Encoding.ASCII.GetString(args.Data, args.Offset, args.Count).Split(this.lineSeparators, StringSplitOptions.RemoveEmptyEntries);
			foreach (string text in lines)
			{
				// Only while Connecting does the BT? reply complete the handshake begun in
				// Connect: inquiry, a further fixed command, #SESSION 0 and another #BT? are sent
				// before the state becomes Connected. Later BT? lines fall through to the prefix
				// checks.
				if (this.GetDeviceState() == SemDeviceConnectionState.Connecting && text.StartsWith("BT?"))
				{
					this.SendCommand("\r\n#INQUIRY=10\r\n");
					this.SendCommand(StringTable.GetString(-1843113497));
					this.SendCommand("\r\n#SESSION 0\r\n");
					this.SendCommand("\r\n#BT?\r\n");
					this.StartInquiry(false);
					this.ChangeState(SemDeviceConnectionState.Connected);
					this.GetDongleManager().ReportDiagnostic("Server-" + this.GetDeviceName() + "-Server", SemConnectionDiagnosticsStatus.NameAlreadyPresent, "Server Scanning");
				}
				else
				{
					if (text.StartsWith("#ADDR"))
					{
						// Expected form: "#ADDR <address> NAME <name>". Only names starting with
						// LANRATIA are reported as sensors, but every name is cached.
						string[] parts = text.Split(this.spaceSeparator, 3);
						if (parts.Length == 3)
						{
							string name = parts[2].Replace("NAME ", string.Empty);
							lock (SensorSession.knownNames)
							{
								SensorSession.knownNames[parts[1]] = name;
							}
							if (name.ToUpperInvariant().StartsWith("LANRATIA"))
							{
								this.RaiseSensorInfo(new LanratiaBluetoothSensorInfo(parts[1])
								{
									Name = name
								});
							}
						}
						// Each #ADDR line counts as one reported device even if malformed. While
						// more devices are expected, the deadline moves six seconds later.
						if (Interlocked.Decrement(ref deviceCounter) <= 0)
						{
							this.EndInquiry();
						}
						else
						{
							try
							{
								if (this.inquiryDeadline != null)
								{
									DateTime value = this.inquiryDeadline.Value;
									this.inquiryDeadline = value.AddSeconds(6.0);
								}
							}
							catch
							{
							}
						}
						if (this.GetDongleManager().LogHandler != null)
						{
							this.GetDongleManager().LogHandler.Log("Server.ReceivedDataEvent: Found (from) \"" + text + "\" _DeviceCounter " + this.deviceCounter.ToString());
						}
					}
					else
					{
						if (text.StartsWith("#NAME"))
						{
							string[] parts = text.Split(this.spaceSeparator);
							// Needs at least five tokens; a parts[3] of XXXX is not cached.
							if (parts.Length > 4 && parts[3] != "XXXX")
							{
								string key = parts[1];
								lock (SensorSession.knownNames)
								{
									SensorSession.knownNames[key] = parts[3].Replace("NAME ", string.Empty);
								}
							}
						}
						else
						{
							if (text.StartsWith("#DEVICECOUNT"))
							{
								// Two forms: "#DEVICECOUNT n" starts the count, and "#DEVICECOUNT
								// <address> <rest>" reports one device. A cached name is used
								// directly; otherwise the server is asked about the address and
								// the count is left unchanged.
								string[] parts = text.Split(this.spaceSeparator, 3);
								int partCount = parts.Length;
								if (partCount != 2)
								{
									if (partCount == 3)
									{
										string address = parts[1];
										string name;
										bool known;
										lock (SensorSession.knownNames)
										{
											known = SensorSession.knownNames.TryGetValue(address, out name);
										}
										if (known && !string.IsNullOrEmpty(name))
										{
											if (name.ToUpperInvariant().StartsWith("LANRATIA"))
											{
												this.RaiseSensorInfo(new LanratiaBluetoothSensorInfo(address)
												{
													Name = name
												});
											}
											if (Interlocked.Decrement(ref deviceCounter) <= 0)
											{
												this.EndInquiry();
											}
											if (this.GetDongleManager().LogHandler != null)
											{
												this.GetDongleManager().LogHandler.Log("Server.ReceivedDataEvent: Found (from) \"" + text + "\" _DeviceCounter " + this.deviceCounter.ToString());
											}
										}
										else
										{
											this.SendCommand("#ADDR" + address);
										}
									}
								}
								else
								{
									// A count that is not a number parses as 0, which ends the
									// inquiry at once.
									int.TryParse(parts[1], out this.deviceCounter);
									if (this.deviceCounter <= 0)
									{
										this.EndInquiry();
									}
									if (this.GetDongleManager().LogHandler != null)
									{
										this.GetDongleManager().LogHandler.Log(StringTable.GetString(-1843113756) + this.deviceCounter.ToString());
									}
								}
							}
							else
							{
								// #CONNECT ends a pairing exchange: the busy flag and both
								// counters are reset.
								if (text.StartsWith("#CONNECT"))
								{
									this.pairingBusy = false;
									Interlocked.Exchange(ref this.pairingAttempts, 0);
									Interlocked.Exchange(ref this.linkKeyErrors, 0);
									// With five parts the fifth holds the rest of the line, which
									// is uppercased and stored for the address. A shorter line
									// with a numeric address counts as a failed connect: a fixed
									// command is sent, a diagnostic raised and the address
									// dropped.
									string[] parts = text.Split(this.spaceSeparator, 5);
									if (parts.Length == 5)
									{
										byte address;
										if (byte.TryParse(parts[1], out address))
										{
											string sensorName = parts[4].ToUpper();
											lock (this.connectionsLock)
											{
												this.sensorNames[address] = sensorName;
											}
											this.GetDongleManager().ReportDiagnostic(this.ResolveSensorName(sensorName), SemConnectionDiagnosticsStatus.Success, "Connected!", this.GetDeviceName());
										}
									}
									else
									{
										if (parts.Length > 1)
										{
											byte address;
											if (byte.TryParse(parts[1], out address))
											{
												this.SendCommand(StringTable.GetString(-1843113497));
												this.GetDongleManager().ReportDiagnostic("Server-" + this.GetDeviceName() + "-Server", SemConnectionDiagnosticsStatus.NameAlreadyPresent, StringTable.GetString(-1843110022));
												this.DropAddress(address, true);
											}
										}
									}
								}
								else
								{
									if (text.StartsWith("#DETAIL"))
									{
										// The server is asking for a sensor's key; pairingBusy
										// stays set so TryAcquireSensor waits.
										this.pairingBusy = true;
										// Substring(7) drops the whole "#DETAIL" prefix, so the
										// address handed to FindSensorByAddress is bare.
										string address = text.Substring(7).TrimEnd(new char[]
										{
											'?'
										});
										// The reply is "#DETAIL" followed directly by the address
										// and the sensor's PinCode; sensors the manager does not
										// know get 0000.
										LanratiaBluetoothSensorInfo lanratiaBluetoothSensorInfo = this.GetDongleManager().FindSensorByAddress(address);
										if (lanratiaBluetoothSensorInfo != null)
										{
											this.SendCommand("#DETAIL" + address + "" + lanratiaBluetoothSensorInfo.PinCode);
											this.GetDongleManager().ReportDiagnostic(lanratiaBluetoothSensorInfo.Name, SemConnectionDiagnosticsStatus.Success, "Connecting", this.GetDeviceName());
										}
										else
										{
											this.SendCommand("#DETAIL" + address + "0000");
											this.GetDongleManager().ReportDiagnostic(address, SemConnectionDiagnosticsStatus.Success, "Connecting", this.GetDeviceName());
										}
									}
									else
									{
										// #LINKKEY progress report: parts[2] is the address and
										// parts[4] a status code. The sensor is named from
										// sensorNames, otherwise from the pairing candidate; if
										// neither applies, the line is ignored.
										if (text.StartsWith("#LINKKEY"))
										{
											Interlocked.Exchange(ref this.pairingAttempts, 0);
											string[] parts = text.Split(this.spaceSeparator);
											if (parts.Length >= 5)
											{
												byte linkAddress;
												if (byte.TryParse(parts[2], out linkAddress))
												{
													string sensorName = null;
													string sensorAddress;
													if (this.sensorNames.TryGetValue(linkAddress, out sensorAddress))
													{
														sensorName = this.ResolveSensorName(sensorAddress);
													}
													else
													{
														if (this.candidateSensor != null)
														{
															sensorName = this.candidateSensor.Name;
															sensorAddress = this.candidateSensor.AddressNoBrackets;
														}
													}
													if (sensorName != null)
													{
														string code = parts[4];
														if (code == "0")
														{
															this.pairingBusy = false;
														}
														else
														{
															if (code == "3" || code == "5")
															{
																this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Waiting for pairing.", this.GetDeviceName());
															}
															else
															{
																// Codes 18 and 19 count as key errors only while
																// nothing is connected. Errors 1 to 3 are only
																// reported, 4 to 9 each restart the inquiry, and the
																// tenth resets the count and restarts the inquiry
																// with the port shut down.
																if (code == "18" || code == "19")
																{
																	if (this.GetConnectionCount() == 0)
																	{
																		int errorCount = Interlocked.Increment(ref this.linkKeyErrors);
																		if (errorCount >= 4)
																		{
																			if (errorCount >= 10)
																			{
																				Interlocked.Exchange(ref this.linkKeyErrors, 0);
																				this.GetDongleManager().ReportDiagnostic("Server-" + GetDeviceName() + "-Server", SemConnectionDiagnosticsStatus.Dropout, StringTable.GetString(-1843110307));
																				if (!this.StartInquiry(true))
																				{
																					this.Disconnect(true);
																				}
																			}
																			else
																			{
																				this.StartInquiry(false);
																			}
																		}
																	}
																	// The candidate is forgotten after any key error, so
																	// the next TryAcquireSensor picks afresh.
																	this.candidateSensor = null;
																	this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Incorrect pairing key", this.GetDeviceName());
																}
																else
																{
																	if (code == "21")
																	{
																		// Code 21 drops the address without sending #DD.
																		this.DropAddress(linkAddress, false);
																		this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.Dropout, "No response from device", this.GetDeviceName());
																	}
																	else
																	{
																		if (code == "14")
																		{
																			this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Authenticating with sensor", this.GetDeviceName());
																		}
																		else
																		{
																			if (code == "12")
																			{
																				this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Waiting for SCO audio request", this.GetDeviceName());
																				// After code 12 the link-key status is requested
																				// again.
																				this.SendCommand("\r\n#LINKKEY?\r\n");
																			}
																			else
																			{
																				if (code == "17")
																				{
																					this.pairingBusy = true;
																					this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Wakeup successful", this.GetDeviceName());
																				}
																				else
																				{
																					// For codes not listed, a line of exactly six tokens
																					// has parts[5] checked; any other line has its code
																					// reported as is.
																					if (parts.Length == 6)
																					{
																						if (parts[5] == StringTable.GetString(-1843110864))
																						{
																							this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Authentication timeout", this.GetDeviceName());
																						}
																						else
																						{
																							if (parts[5].EndsWith("not authorized"))
																							{
																								this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Not authorized", this.GetDeviceName());
																								if (!string.IsNullOrWhiteSpace(sensorAddress))
																								{
																									this.SendCommand("#DISPIN" + sensorAddress);
																								}
																							}
																							else
																							{
																								this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Other args5: " + parts[5], this.GetDeviceName());
																								if (parts[5].Contains(" PIN "))
																								{
																									this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Incorrect pairing key", this.GetDeviceName());
																									if (!string.IsNullOrWhiteSpace(sensorAddress))
																									{
																										this.SendCommand("#DISPIN" + sensorAddress);
																									}
																								}
																							}
																						}
																					}
																					else
																					{
																						this.GetDongleManager().ReportDiagnostic(sensorName, SemConnectionDiagnosticsStatus.ReceivedData, "Other args:" + code, this.GetDeviceName());
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
										else
										{
											// #SUMMARY names the address in parts[11] with
											// parts[10]; an address that already has a name keeps
											// it.
											if (text.StartsWith("#SUMMARY"))
											{
												string[] parts = text.Split(this.spaceSeparator);
												byte address;
												if (parts.Length > 11 && byte.TryParse(parts[11], out address) && !this.sensorNames.ContainsKey(address))
												{
													string sensorName = parts[10].ToUpperInvariant();
													lock (this.connectionsLock)
													{
														this.sensorNames[address] = sensorName;
													}
													this.GetDongleManager().ReportDiagnostic(this.ResolveSensorName(sensorName), SemConnectionDiagnosticsStatus.NameAlreadyPresent, "Found sensor in range.", this.GetDeviceName());
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Data handlers get the whole payload after every line has been handled.
			if (eventHandler != null)
			{
				eventHandler(this, args);
			}
		}
		private string ResolveSensorName(string sensorName)
		{
			return this.GetDongleManager().GetSensorName(sensorName);
		}
		/// <summary>
		///     告诉Session激活蓝牙 DONGLE 的搜寻。
		/// </summary>
		internal bool StartInquiry(bool resetDongle)
		{
			this.SendCommand("\r\n#INQUIRY=10\r\n");
			if (resetDongle)
			{
				SiUsbSerialPort serialPort = this.port;
				serialPort?.Shutdown();
			}
			return true;
		}
		/// <summary>
		/// Decides whether a pairing may start and starts it. A pending busy flag is consumed
		/// first. Then traffic is judged on the peak of the last three byte samples: with an
		/// inquiry running, above 29000 bytes, or with seven names stored, no pairing starts. The
		/// result is true only for a consumed busy flag or a peak below 15000.
		/// </summary>
		internal bool TryAcquireSensor()
		{
			if (this.pairingBusy)
			{
				this.pairingBusy = false;
				return true;
			}
			// An earlier candidate is cleared first, so GetCandidateSensor returns null whenever
			// no pairing starts.
			this.candidateSensor = null;
			// Sampling resets receivedBytes, so each call sees only the bytes read since the
			// previous call.
			long received = Interlocked.Exchange(ref this.receivedBytes, 0L);
			long peak = Math.Max(received, Math.Max(this.lastReceivedBytes, this.previousReceivedBytes));
			this.previousReceivedBytes = this.lastReceivedBytes;
			this.lastReceivedBytes = received;
			if (this.inquiryDeadline != null)
			{
				return false;
			}
			if (peak > 29000L)
			{
				return false;
			}
			// Samples 10000, 20000 and 5000 give a peak of 20000: not above 29000 but not below
			// 15000. busyRounds climbs, the first four such calls return false, and the fifth goes
			// on to pairing with result false.
			bool result = peak < 15000L;
			if (!result)
			{
				this.busyRounds += 1;
				if (this.busyRounds <= 4)
				{
					return false;
				}
			}
			this.busyRounds = 0;
			if (this.sensorNames.Count >= 7)
			{
				return false;
			}
			this.candidateSensor = this.GetDongleManager().NextAvailableSensor();
			if (this.candidateSensor != null)
			{
				// After more than four pairing attempts without a #LINKKEY or #CONNECT, the
				// candidate is abandoned and the port is shut down. StartInquiry always returns
				// true, so Disconnect is not reached here.
				if (Interlocked.Increment(ref this.pairingAttempts) > 4)
				{
					this.candidateSensor = null;
					this.pairingAttempts = 0;
					this.GetDongleManager().ReportDiagnostic("Server-" + this.GetDeviceName() + "-Server", SemConnectionDiagnosticsStatus.Dropout, StringTable.GetString(-1843111069));
					if (!this.StartInquiry(true))
					{
						this.Disconnect(true);
					}
					return result;
				}
				this.pairingBusy = true;
				// Pairing starts by asking the server for the candidate's details; OnDataReceived
				// answers the server's #DETAIL reply with the key.
				this.SendCommand("#DETAIL" + this.candidateSensor.AddressNoBrackets + "?");
				this.GetDongleManager().ReportDiagnostic(this.candidateSensor.Name, SemConnectionDiagnosticsStatus.Success, "Requesting pairing key", this.GetDeviceName());
			}
			return result;
		}
		internal List<string> GetSensorNames()
		{
			lock (this.connectionsLock)
			{
				return this.sensorNames.Values.ToList<string>();
			}
		}
		/// <summary>
		/// Starts a device count. seconds is capped at 48, and the deadline is twice that plus 30
		/// s: 10 gives 50 s and 48 gives 126 s. The value is appended without a space, as in
		/// "#DEVICECOUNT10".
		/// </summary>
		internal void DiscoverDevices(byte seconds)
		{
			if (seconds > 48)
			{
				seconds = 48;
			}
			this.inquiryDeadline = DateTime.UtcNow.AddSeconds(seconds * 2 + 30);
			this.SendCommand("#DEVICECOUNT" + seconds.ToString());
		}
		/// <summary>
		/// Called for #ADDR and #DEVICECOUNT devices whose name has the expected prefix.
		/// </summary>
		private void RaiseSensorInfo(LanratiaBluetoothSensorInfo sensor)
		{
			EventHandler<LanratiaBluetoothInfoEventArgs> eventHandler = this.sensorInfoHandlers;
			if (eventHandler != null)
			{
				LanratiaBluetoothInfoEventArgs e = new LanratiaBluetoothInfoEventArgs(sensor);
				eventHandler(this, e);
			}
		}
		/// <summary>
		/// Clears the deadline so TryAcquireSensor may pair again, then raises the same disconnect
		/// handlers that DisconnectCore raises.
		/// </summary>
		private void EndInquiry()
		{
			this.inquiryDeadline = null;
			EventHandler eventHandler = this.disconnectHandlers;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}
		public void AddSensorInfoHandler(EventHandler<LanratiaBluetoothInfoEventArgs> handler)
		{
			EventHandler<LanratiaBluetoothInfoEventArgs> eventHandler = this.sensorInfoHandlers;
			EventHandler<LanratiaBluetoothInfoEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<LanratiaBluetoothInfoEventArgs> value = (EventHandler<LanratiaBluetoothInfoEventArgs>)Delegate.Combine(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<LanratiaBluetoothInfoEventArgs>>(ref this.sensorInfoHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		public void RemoveSensorInfoHandler(EventHandler<LanratiaBluetoothInfoEventArgs> handler)
		{
			EventHandler<LanratiaBluetoothInfoEventArgs> eventHandler = this.sensorInfoHandlers;
			EventHandler<LanratiaBluetoothInfoEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<LanratiaBluetoothInfoEventArgs> value = (EventHandler<LanratiaBluetoothInfoEventArgs>)Delegate.Remove(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<LanratiaBluetoothInfoEventArgs>>(ref this.sensorInfoHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// Disconnect handlers get EventArgs.Empty both when an inquiry ends and when the port
		/// closes, so the arguments alone do not tell these apart.
		/// </summary>
		public void AddDisconnectHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.disconnectHandlers;
			EventHandler previous;
			do
			{
				previous = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.disconnectHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		public void RemoveDisconnectHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.disconnectHandlers;
			EventHandler previous;
			do
			{
				previous = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.disconnectHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// The state is stored before any handler runs, so handlers see the new state. Wrap
		/// handlers run first and may set IsOpen on the shared args to keep the stateChanged
		/// handlers from running. Each real change resets the tick that the timer's timeouts count
		/// from.
		/// </summary>
		private void ChangeState(SemDeviceConnectionState newState)
		{
			SemDeviceConnectionState previousState = this.GetDeviceState();
			if (previousState == newState)
			{
				return;
			}
			ConnectionStateEventArgs stateArgs = new ConnectionStateEventArgs();
			stateArgs.SetPreviousState(previousState);
			stateArgs.SetState(newState);
			stateArgs.SetIsOpen(false);
			this.StoreState(newState);
			this.stateChangedTick = Environment.TickCount;
			EventHandler<ConnectionStateEventArgs> eventHandler = this.wrapStateHandlers;
			if (eventHandler != null)
			{
				eventHandler(this, stateArgs);
			}
			EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> eventHandler2 = this.stateChangedHandlers;
			if (eventHandler2 != null && !stateArgs.GetIsOpen())
			{
				eventHandler2(this, new Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs
				{
					PreviousState = previousState,
					State = newState
				});
			}
			// Entering Disconnected also tears the session down; when this comes from
			// DisconnectCore, the inner call returns at once because the state is already
			// Disconnected.
			if (newState == SemDeviceConnectionState.Disconnected)
			{
				this.Disconnect(false);
			}
		}
		public SemDeviceConnectionState GetDeviceState()
		{
			return this.state;
		}
		private void StoreState(SemDeviceConnectionState newState)
		{
			this.state = newState;
		}
		/// <summary>
		/// Called on each real state change unless a wrap handler set IsOpen.
		/// </summary>
		public void AddStateChangedHandler(EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> handler)
		{
			EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> eventHandler = this.stateChangedHandlers;
			EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> value = (EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs>)Delegate.Combine(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs>>(ref this.stateChangedHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		public void RemoveStateChangedHandler(EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> handler)
		{
			EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> eventHandler = this.stateChangedHandlers;
			EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs> value = (EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs>)Delegate.Remove(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<Lanratia.DongleExtension.WrapDeviceConnectionStateChangedEventArgs>>(ref this.stateChangedHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// Wrap handlers run before the stateChanged handlers for each change.
		/// </summary>
		internal void AddWrapStateHandler(EventHandler<ConnectionStateEventArgs> handler)
		{
			EventHandler<ConnectionStateEventArgs> eventHandler = this.wrapStateHandlers;
			EventHandler<ConnectionStateEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<ConnectionStateEventArgs> value = (EventHandler<ConnectionStateEventArgs>)Delegate.Combine(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<ConnectionStateEventArgs>>(ref this.wrapStateHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		internal void RemoveWrapStateHandler(EventHandler<ConnectionStateEventArgs> handler)
		{
			EventHandler<ConnectionStateEventArgs> eventHandler = this.wrapStateHandlers;
			EventHandler<ConnectionStateEventArgs> previous;
			do
			{
				previous = eventHandler;
				EventHandler<ConnectionStateEventArgs> value = (EventHandler<ConnectionStateEventArgs>)Delegate.Remove(previous, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler<ConnectionStateEventArgs>>(ref this.wrapStateHandlers, value, previous);
			}
			while (eventHandler != previous);
		}
		/// <summary>
		/// The sensor that TryAcquireSensor last picked, or null.
		/// </summary>
		internal LanratiaBluetoothSensorInfo GetCandidateSensor()
		{
			return this.candidateSensor;
		}
	}
}
