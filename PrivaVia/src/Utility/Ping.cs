/*
 * Sends ICMP echo requests over a raw IPv4 socket and times the replies. PingHost resolves the
 * host and builds one echo packet with Serialize. It stamps that packet with a CheckSum result and
 * resends it unchanged on each attempt, opening a fresh socket every time. In interactive mode
 * results and errors go to the console; otherwise setup failures surface as exceptions.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;

namespace PrivaVia.Utility
{
	public class Ping
	{
		private class IcmpPacket
		{
			public byte Type;
			public byte SubCode;
			public UInt16 CheckSum;
			public UInt16 Identifier;
			public UInt16 SequenceNumber;
			public byte[] Data;
		}

		private const Int32 SOCKET_ERROR = -1;
		private const int ICMP_ECHO = 8;

		/// <summary>
		/// Returns the mean round-trip time in milliseconds over answered requests. It returns -1
		/// when none were answered or, in interactive mode, when setup fails. lngPingCount 0 pings
		/// without end, and lngPingTimeout, in milliseconds, serves as both socket timeout and
		/// reply-time limit.
		/// </summary>
		public static double PingHost (string strPingHost, int iPingBytes, uint lngPingCount, uint lngPingTimeout, bool interactive)
		{
			// let the user opt to throw an exception instead of messing with the console
			// they can catch it and close it for them-self
			IPHostEntry heDestination, heLocal;
			double roundTripTime = 0;
			int timeout = 0;
			// Timeout from Echo Reply
			uint icmpSequence = 0;
			// Loop count
			bool infinitePing = false;
			// If UInt.MinValue then Ping forever
			
			try {
				heDestination = Dns.GetHostEntry(strPingHost);
			} catch (Exception) {
				if (interactive) {
					Console.WriteLine("Unkown host {0}", strPingHost);
					return -1;
				} else {
					throw;
				}
				
			}
			// Prefers the first IPv4 address to match the InterNetwork socket, falling back to the
			// first listed address; the port is 0 since ICMP has no ports.
			IPEndPoint ipepServer = new IPEndPoint(Array.Find(heDestination.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? heDestination.AddressList[0], 0);
			EndPoint epServer = ipepServer;
			
			heLocal = Dns.GetHostEntry(Dns.GetHostName());
			// epClient is passed by ref to ReceiveFrom, which overwrites it with each reply's
			// sender.
			IPEndPoint ipepClient = new IPEndPoint(Array.Find(heLocal.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? heLocal.AddressList[0], 0);
			EndPoint epClient = ipepClient;
			
			int PacketLength = 0;
			IcmpPacket icmpSend = new IcmpPacket();
			icmpSend.Type = ICMP_ECHO;
			icmpSend.SubCode = 0;
			icmpSend.CheckSum = UInt16.Parse("0");
			icmpSend.Identifier = UInt16.Parse("45");
			icmpSend.SequenceNumber = UInt16.Parse("0");
			icmpSend.Data = new Byte[iPingBytes];
			for (int i = 0; i < iPingBytes; i++)
			{
				icmpSend.Data[i] = Convert.ToByte('#');
			}
			// The payload is iPingBytes copies of '#', so 32 bytes of data give a 40-byte packet.
			PacketLength = iPingBytes + 8;
			Byte[] buffer = new Byte[PacketLength];
			int Status = 0;
			// This first pass runs with CheckSum still 0, because the checksum is computed over
			// the packet with that field zeroed.
			Status = Serialize(icmpSend, buffer, PacketLength, iPingBytes);
			if (Status == -1) {
				if (interactive) {
					Console.WriteLine("Error in Making Packet");
					return -1;
				} else {
					throw new Exception("Error in Making Packet");
				}
			}
			
			// Splits the packet into 16-bit words in BitConverter's machine byte order; a 40-byte
			// packet gives 20 words.
			UInt16[] cs_buffer = new UInt16[System.Convert.ToInt32(System.Math.Ceiling((double)Status / 2))];
			int j = 0;
			int k = 0;
			while (k < cs_buffer.Length) {
				cs_buffer[k] = BitConverter.ToUInt16(buffer, j);
				j += 2;
				k += 1;
			}
			
			icmpSend.CheckSum = CheckSum(cs_buffer);
			Byte[] SendBuffer = new Byte[PacketLength];
			// The second pass writes the packet again, now with its checksum, into SendBuffer,
			// which every attempt sends unchanged.
			Status = Serialize(icmpSend, SendBuffer, PacketLength, iPingBytes);
			if (Status == -1) {
				if (interactive) {
					Console.WriteLine("Error in Making Packet");
					return -1;
				} else {
					throw new Exception("Error in Making Packet");
				}
			}
			
			if (interactive) Console.WriteLine("\nPinging {0} [{1}] with {2} bytes of data:\n", strPingHost, ipepServer.Address.ToString(), iPingBytes);
			
			if (lngPingCount == 0) {
				infinitePing = true;
			}
			long IcmpTransmit = 0;
			long IcmpReceived = 0;
			double AverageTime = 0.0;
			double MaxTime = double.MinValue;
			double MinTime = double.MaxValue;
			do
			{
				bool retry = false;
				Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)lngPingTimeout);
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)lngPingTimeout);
				Byte[] ReceiveBuffer = new Byte[65535];
				
				Stopwatch sw = new Stopwatch();
				sw.Start();
				IcmpTransmit += 1;
				Status = socket.SendTo(SendBuffer, PacketLength, SocketFlags.None, epServer);
				if (Status == SOCKET_ERROR) {
					if (interactive) Console.WriteLine("Socket Error cannot Send Packet");
				}
				timeout = 0;
				while (! retry)
				{
					try {
						// The first datagram with a positive length is taken as the reply; the
						// loop repeats only when ReceiveFrom returns 0.
						Status = socket.ReceiveFrom(ReceiveBuffer, 65535, SocketFlags.None, ref epClient);
					}
					catch {
						if (interactive) Console.WriteLine("Request timed out. \n");
						retry = false;
						break;
					}
					
					
					if (Status == SOCKET_ERROR)
					{
						if (interactive) Console.WriteLine("Host not Responding");
						retry = false;
						break;
					}
					else if (Status > 0)
					{
						retry = true;
						sw.Stop();
						// Converts ticks to milliseconds: for example, 25,000 ticks at a Frequency
						// of 10,000,000 gives 2.5 ms.
						roundTripTime = ((1000 * (double)sw.ElapsedTicks) / Stopwatch.Frequency);
						// A reply slower than the timeout counts as lost.
						if (roundTripTime > lngPingTimeout) {
							if (interactive) {
								Console.WriteLine("Request timed out.");
								Thread.Sleep(TimeSpan.FromMilliseconds(1000));
							}
							retry = false;
							break;
						}
						
						if (roundTripTime < -10 && interactive) {
							// Subtracting 28 removes the 20-byte IPv4 header and the 8-byte ICMP
							// header that the raw socket returns with the payload.
							Console.WriteLine("Reply from {0}: bytes: {1} time:<10ms", ipepServer.Address.ToString(), Status - 28);
						} else if(interactive) {
							Console.WriteLine("Reply from {0}: bytes: {1} time: {2}ms {3}ms2 {4}ticks {5:0.000} ms", ipepServer.Address.ToString() ,Status - 28, roundTripTime, sw.ElapsedMilliseconds, sw.ElapsedTicks, ((1000d * (float)sw.ElapsedTicks) / Stopwatch.Frequency));
						}
						break;
						
					}
				}
				// A true retry means a reply was accepted, so it updates the received count, the
				// sum used for the average, and the min and max.
				if (retry) {
					IcmpReceived++;
					AverageTime += roundTripTime;
					if (roundTripTime > MaxTime)
						MaxTime = roundTripTime;
					if (roundTripTime < MinTime)
						MinTime = roundTripTime;
				}
				// Counts attempts, answered or not, so lngPingCount 4 runs the loop four times.
				icmpSequence++;
				
				socket.Shutdown(SocketShutdown.Both);
				socket.Close();
			} while (infinitePing || icmpSequence < lngPingCount);
			
			
			if (interactive) {
				Console.WriteLine("\nPing statistics for {0}", ipepServer.Address.ToString());
				if (IcmpTransmit == 0) {
					Console.WriteLine("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),", IcmpTransmit, IcmpReceived, IcmpTransmit - IcmpReceived, 0);
				} else {
					Console.WriteLine("    Packets: Sent = {0}, Received = {1}, Lost = {2} ({3}% loss),", IcmpTransmit, IcmpReceived, IcmpTransmit - IcmpReceived, ((IcmpTransmit - IcmpReceived) / (double)IcmpTransmit) * 100);
				}
				Console.WriteLine("Approximate round trip times in milli-seconds:");
				// With no replies, MinTime and MaxTime still hold their sentinels, so zeros are
				// printed instead.
				if (IcmpReceived == 0) {
					Console.WriteLine("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", 0, 0, 0);
				} else {
					Console.WriteLine("    Minimum = {0}ms, Maximum =  {1}ms, Average =  {2}ms", MinTime, MaxTime, AverageTime / IcmpReceived);
				}
			}
			
			if (IcmpReceived > 0) {
				return (AverageTime / IcmpReceived);
			} else {
				return -1;
			}
			
		}

		/// <summary>
		/// Writes type, code, checksum, identifier and sequence as 8 header bytes, then PingData
		/// payload bytes. It returns the total byte count, or -1 if that differs from PacketSize.
		/// </summary>
		private static int Serialize(IcmpPacket ThisPacket, Byte[] Buffer, int PacketSize, int PingData)
		{
			int Status = 0;
			int Offset = 0;
			
			Byte[] btype = new Byte[1];
			btype[0] = ThisPacket.Type;
			
			Byte[] bcode = new Byte[1];
			bcode[0] = ThisPacket.SubCode;
			
			Byte[] bcheck = BitConverter.GetBytes(ThisPacket.CheckSum);
			Byte[] bid = BitConverter.GetBytes(ThisPacket.Identifier);
			Byte[] bseq = BitConverter.GetBytes(ThisPacket.SequenceNumber);
			
			// Serialize the Type
			Array.Copy(btype, 0, Buffer, Offset, btype.Length);
			Offset += btype.Length;
			
			// Serialize the SubCode
			Array.Copy(bcode, 0, Buffer, Offset, bcode.Length);
			Offset += bcode.Length;
			// Serialize the CheckSum
			Array.Copy(bcheck, 0, Buffer, Offset, bcheck.Length);
			Offset += bcheck.Length;
			
			// Serialize the ID
			Array.Copy(bid, 0, Buffer, Offset, bid.Length);
			Offset += bid.Length;
			
			// Serialize the Packet Sequence
			Array.Copy(bseq, 0, Buffer, Offset, bseq.Length);
			Offset += bseq.Length;
			
			// Copy the Icmp Data
			Array.Copy(ThisPacket.Data, 0, Buffer, Offset, PingData);
			Offset += PingData;
			
			if (Offset == PacketSize) {
				Status = Offset;
			} else {
				Status = -1;
			}
			return Status;
		}

		/// <summary>
		/// Computes a ones'-complement checksum: it sums the words, folds the carries into the low
		/// 16 bits twice, then inverts the result.
		/// </summary>
		private static UInt16 CheckSum(UInt16[] BufferToChecksum)
		{
			Int32 Checksum = 0;
			uint index;
			for (index = 0; index < BufferToChecksum.Length; index++)
			{
				Checksum += Convert.ToInt32(BufferToChecksum[(int)index]);
			}
			// For example, a sum of 0x1FFFE folds to 0x1 + 0xFFFE = 0xFFFF, the next fold adds 0,
			// and inverting leaves 0x0000.
			Checksum = (Checksum >> 16) + (Checksum & 0xffff);
			Checksum += Checksum >> 16;
			return (UInt16)(~Checksum);
		}
	}
}
