/*
 * Serial-port transport that reads incoming bytes and sends queued outgoing bytes on one
 * background thread. Connect opens the port through init and then starts that thread. Write copies
 * a frame into a shared buffer under a lock on that buffer, then sets a flag that the loop checks
 * on each pass. Received bytes are passed to raise_out_data. Disconnect clears the run flag and
 * waits for the loop to close the port.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace comserv;

public class CRCommType:BaseCommType
{
	private int baudrate;

	private Thread rs485_thread;

	private SerialPort port;

	private Boolean run = false;

	private Boolean send_command = false;   
	/// <summary>
	/// Shared between Write and the read loop; the array itself is the lock object. The constructor
	/// sizes it to 512 bytes.
	/// </summary>
	private byte[] data_to_write;
	/// <summary>
	/// Reused for every read, so raise_out_data gets this same array, and only the first leng bytes
	/// of it are new.
	/// </summary>
	private byte[] data_to_read;
	private uint write_data_size;

	private Boolean write_data = false;
	public string PortName;

    internal override bool Write(byte[] data, int len)
    {
        Boolean ret = false;
        // The lock keeps the loop from sending a frame while it is only partly copied.
        System.Threading.Monitor.Enter(data_to_write);
        try
        {
            write_data_size = (uint)len;
            for (uint i = 0; i < write_data_size; i++)
            {
                data_to_write[i] = data[i];
            }
            ret = true;
        }
        finally
        {
            System.Threading.Monitor.Exit(data_to_write);
        }
        // Set after the lock is released; the loop clears it before it takes the lock.
        write_data = ret;
        return ret;                                
    }

    internal override Boolean Connect()
    {
        if (init(PortName, baudrate) == false)
        {
            return false;
        }
        isConnected = true;
        rs485_thread = new Thread(new ThreadStart(readThreadLoop));
        DateTime now = DateTime.Now;
        rs485_thread.Name = "Read Cycle " + now;
        // A background thread does not keep the process alive on exit.
        rs485_thread.IsBackground = true;
        rs485_thread.Start();
        return true;
    }
    
    internal override void Disconnect()
    {        
        if (port == null)
        {
            run = false;
            return;
        }
        if (port.IsOpen)
        {
            // The loop checks run about every millisecond and closes the port after it exits. This
            // polls in 50 ms steps until the port reports closed.
            do
            {
                run = false;
                Thread.Sleep(50);
            } while (port.IsOpen == true);
        }
    }

    internal Boolean init(string portname, int speed)
    {
        if (portname == null)
        {
            return false;
        }
        if (portname == "")
        {
            return false;
        }
        // Stops any running loop, which closes the port, before the name and speed are changed.
        Disconnect();
        port.PortName = portname;
        port.BaudRate = speed;        
        try
        {
            port.Open();
            
        }
        catch (Exception ex)
        {
            DateTime dt = DateTime.Now;
            Debug.WriteLine(
                port.PortName + ": CRCommType, init, port->Open, " + ex.ToString() + " " + dt);
            run = false;
            return false;
        }
        // Bytes already waiting right after opening are read and dropped, so the loop only sees
        // later data.
        int leng = port.BytesToRead;
        if (leng > 0)
        {
            byte[] readdt = new byte[leng];
            port.Read(readdt, 0, leng);            
        }
        return true;
    }


	public int COMBaudRate { 
		get { 
			return baudrate; 
		}
		set{
		    baudrate = value;
		    // Connect passes this field to init, not the port's own value.
		    port.BaudRate = value;
		}
	}

    public CRCommType()
    {
        port = new SerialPort();
        port.BaudRate = 19200;
        SequenceNumber = false;
        data_to_write = new byte[512];
        data_to_read = new byte[512];

        pollingPeriod = 0;

        connectionType = CONNECTION_TYPE.CN_RS485_SLAVE;
    }

    private void readThreadLoop()
    {
        Boolean portOK = true;
        run = true;
        while (run)
        {
            try
            {
                int leng = port.BytesToRead;
                if (leng > 0)
                {
                    byte[] buffer = data_to_read;
                    int data_to_read_size = buffer.Length;
                    // Caps a read at the buffer size. If 700 bytes are waiting, 512 are read now
                    // and the other 188 on the next pass.
                    if (leng > data_to_read_size)
                    {
                        leng = data_to_read_size;
                    }
                    port.Read(buffer, 0, leng);
                    raise_out_data(data_to_read, leng);
				}

				if (write_data == true)
                {
                    // Cleared before sending, so a Write made during the send sets it again and is
                    // sent on a later pass.
                    write_data = false;
                    System.Threading.Monitor.Enter(data_to_write);
                    try
                    {
                        Thread.Sleep(1);
                        port.Write(data_to_write, 0, (int)write_data_size);
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(data_to_write);
                    }
                } else
                {
                    // The short sleep keeps the idle loop from spinning at full speed.
                    Thread.Sleep(1);
                }

            }
            catch (Exception ex)
            {
                // Any read or write error ends the loop and marks the link as disconnected. The
                // port is closed below.
                run = false;
                isConnected = false;
                DateTime dt = DateTime.Now;
                Debug.WriteLine(
                    port.PortName + ": CRCommType, readThreadLoop, while, " + ex.ToString() + " " + dt);
            }
        }

        try
        {
        	if(port.IsOpen == portOK)
        	{
        		//ポートクローズ
                port.Close();
            }
        }
        catch (Exception ex)
        {
            DateTime dt = DateTime.Now;
            Debug.WriteLine(
                port.PortName + ": CRCommType, readThreadLoop, port->close, " + ex.ToString() + " " + dt);
            
        }
    }
}
