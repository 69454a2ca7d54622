using System;
using LanratiaLifeMonitorUI;

internal class UnidentifiedConnection : IDisposable
{
    /// <summary>
    /// Shared by every instance and incremented without locking, so ids stay unique only while
    /// connections are created on one thread.
    /// </summary>
    public static int s_next_id = 0;

    public GalraRix.ISemConnection connection;
    public GalraRix.SemDevice decoder;
    public GalraRix.SensorIdEventArgs sensor_id_event;
    public int id;

    /// <summary>
    /// Starts decoding straight away so the sensor id can be learned before the connection is
    /// handed to a monitor.
    /// </summary>
    public UnidentifiedConnection(GalraRix.ISemConnection connection)
    {
        this.connection = connection;
        this.decoder = new GalraRix.SemDevice();
        this.id = s_next_id++;
        // Subscribe before Start so an id message that arrives at once is not missed.
        this.decoder.SensorIdDataReceived += new EventHandler<GalraRix.SensorIdEventArgs>(this.OnSensorIdDataReceived);
        this.decoder.Start(connection);
    }

    /// <summary>
    /// Keeps the id event for the receiver to read, then asks the background receiver to resolve
    /// this connection by its id.
    /// </summary>
    public void OnSensorIdDataReceived(object sender, GalraRix.SensorIdEventArgs e)
    {
        this.sensor_id_event = e;
        LanratiaLifeMonitorBackgroundReceiver.Instance.TryResolveConnection(this.id);
    }

    /// <summary>
    /// Hands the open connection to the caller: the decoder is stopped with false and both fields
    /// are nulled, so a later Dispose neither stops the decoder again nor closes the connection now
    /// owned elsewhere.
    /// </summary>
    public GalraRix.ISemConnection consume()
    {
        this.decoder.Stop(false);
        this.decoder = null;
        GalraRix.ISemConnection c = this.connection;
        this.connection = null;
        return c;
    }

    /// <summary>
    /// Works on local copies and checks each for null, so it is harmless after consume() has
    /// cleared the fields.
    /// </summary>
    private void ReleaseConnection()
    {
        GalraRix.SemDevice decoder = this.decoder;
        if (decoder != null)
        {
            decoder.Stop();
        }
        GalraRix.ISemConnection c = this.connection;
        if (c != null)
        {
            c.Close();
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.ReleaseConnection();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
