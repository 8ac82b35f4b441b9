/*
 * Connects a TCP or UDP socket, batches outgoing protocol streams and cuts received bytes into
 * packets for onPacket, with an optional layer that LZ-compresses and XOR-masks traffic both ways.
 * Update must be called regularly: each call raises a pending disconnect, flushes the batch,
 * parses what the last receive delivered and then starts one new asynchronous receive. Socket
 * callbacks only store byte counts and move the state out of a _RecvWait state, so only Update
 * reads the receive buffer. With LZ on, output runs Send, LzCoder, LzEncoder, Send(byte[]), and
 * input runs ParseData, LzCoder.OnRecv, LzDecoder, ParsePacket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Networks
{
	/// <summary>
	/// Input is groups of one control byte and up to eight tokens: a clear bit means a literal
	/// byte, a set bit a two-byte back-reference into a 4096-byte ring of earlier output. State
	/// survives between calls, so a token split across reads is finished later.
	/// </summary>
	public class LzDecoder
	{
		public delegate void OnDecoded(byte[] buff, int offset, int len);

		/// <summary>
		/// m_Offset and m_Transmit are absolute byte counts, used modulo 4096, for what is written
		/// and what the callback has received.
		/// </summary>
		byte[] m_Buffer = new byte[4096];
		byte[] m_Temp = new byte[2];
		byte m_BitMask = 0;
		/// <summary>
		/// 8 means the next byte is a control byte; 0 to 7 index the token bit being read.
		/// </summary>
		int m_BitPos = 8;
		int m_Offset = 0;
		int m_Transmit = 0;
		int m_Stored = 0;

		public LzDecoder()
		{
		}

		public void Reset()
		{
			m_Offset = 0;
			m_BitPos = 8;
			m_Transmit = 0;
			m_Stored = 0;
		}

		public int Decode(byte[] buffer, int offset, int len, OnDecoded _fillbuffer)
		{
			if (len <= 0) return 0;

			// The kept byte and the first new byte are decoded as a two-byte input, then the rest;
			// the +1 counts the borrowed byte so all of len is reported consumed.
			if (m_Stored > 0)
			{
				int stored = m_Stored;

				m_Temp[stored] = buffer[offset];
				m_Stored = 0;

				Decode(m_Temp, 0, stored + 1, _fillbuffer);

				return Decode(buffer, offset + 1, len - 1, _fillbuffer) + 1;
			}

			int i=0;
			while (i < len)
			{
				if (m_BitPos >= 8)
				{
					m_BitMask = buffer[offset+i++];
					// A zero control byte means eight literals; when all eight are present and
					// stay before the ring's end they are copied at once and m_BitPos stays 8.
					if (m_BitMask == 0 && (i + 8) <= len && ((m_Offset % 4096) + 8) < 4096)
					{
						for (int j = 0; j < 8; j++)
						{
							m_Buffer[(m_Offset + j) % 4096] = buffer[offset+i + j];
						}
						m_Offset += 8;
						i += 8;
					}
					else
					{
						m_BitPos = 0;
					}
				}
				else if ((m_BitMask & (1 << m_BitPos)) != 0)
				{
					if ((i + 1) > len) break;

					// The encoder writes at most 14 as a length, so a low nibble of 0x0F is the
					// one-byte marker ending a short group.
					if ((buffer[offset+i] & 0x0F) == 0x0F)
					{
						m_BitPos = 8;
						i++;
					}
					else
					{
						// Only the first byte of a reference arrived; it is kept in m_Temp below
						// for the next call.
						if ((i + 2) > len) break;

						// For bytes 0x23, 0x01, b is 0x0123: length 3 + 3 = 6, and the copy starts
						// 0x012 + 1 = 19 bytes back.
						ushort b = (ushort)(buffer[offset+i] + ((ushort)buffer[offset+i + 1] << 8));
						i += 2;

						int length = (b & 0x0f) + 3;

						int next_offset = m_Offset - (((int)(b >> 4) & 4095) + 1);

						// When source or destination would cross the ring's end, bytes are copied
						// one at a time so output up to the end is handed on before slot 0 is
						// overwritten.
						if (((m_Offset % 4096) + length) < 4096 && ((next_offset & 4095) + length) <= 4096)
						{
							for (int j = 0; j < length; j++)
							{
								m_Buffer[(m_Offset + j) % 4096] = m_Buffer[(next_offset + j) & 4095];
							}
							m_Offset += length;
						}
						else
						{
							for (int j = 0; j < length; j++)
							{
								m_Buffer[(m_Offset++) % 4096] = m_Buffer[(next_offset++) & 4095];
								if ((m_Offset % 4096) == 0)
								{
									_fillbuffer(m_Buffer, (m_Transmit % 4096), m_Offset - m_Transmit);
									m_Transmit = m_Offset;
								}
							}
						}
						m_BitPos++;
					}
				}
				else
				{
					m_Buffer[(m_Offset % 4096)] = buffer[offset + i++];
					m_Offset++;
					m_BitPos++;

					if ((m_Offset % 4096) == 0)
					{
						_fillbuffer(m_Buffer, (m_Transmit % 4096), m_Offset - m_Transmit);
						m_Transmit = m_Offset;
					}
				}
			}

			// Runs never cross the ring's end, since every wrap flushed first.
			if (m_Transmit != m_Offset)
			{
				_fillbuffer(m_Buffer, (m_Transmit % 4096), m_Offset - m_Transmit);
				m_Transmit = m_Offset;
			}

			if (i < len)
			{
				m_Temp[0] = buffer[offset + i];
				m_Stored = 1;
			}

			return len;
		}
	}

	/// <summary>
	/// Produces the format LzDecoder reads, keeping the last 4096 input bytes in a ring and, per
	/// three-byte hash, a chain of ring positions from oldest (m_Head) to newest (m_Tail) linked
	/// through m_Next.
	/// </summary>
	public class LzEncoder
	{
		public delegate void OnEncoded(byte[] buff, int len);

		/// <summary>
		/// Chain terminator, outside the ring indexes 0 to 4095.
		/// </summary>
		static short _EMPTY = 4096;

		int m_Offset = 0;
		byte[] m_Buffer = new byte[4096];
		/// <summary>
		/// The two ring bytes overwritten last, so an evicted position's hash can still be
		/// computed.
		/// </summary>
		byte[] m_LastData = new byte[2];
		short[] m_Next = new short[4096];
		short[] m_Head = new short[512];
		short[] m_Tail = new short[512];

		public LzEncoder()
		{
		}

		/// <summary>
		/// Must run before the first Encode, since new chains hold zeros rather than _EMPTY.
		/// </summary>
		public void Reset()
		{
			m_Offset = 0;
			for (int j = 0; j < 512; j++)
			{
				m_Tail[j] = m_Head[j] = _EMPTY;
			}

			for (int j = 0; j < 4096; j++)
				m_Buffer[j] = 0;

			for (int j = 0; j < 4096; j++)
				m_Next[j] = 0;
		}

		/// <summary>
		/// Output of each call ends on a group boundary and reaches _encoded in pieces from a local
		/// 512-byte buffer.
		/// </summary>
		public void Encode(byte[] buffer, int len, OnEncoded _encoded)
		{
			byte[] buff = new byte[512];
			int offset = 0;

			// Control byte plus up to eight tokens of at most two bytes; cc is its length, printc
			// its token count.
			byte[] tmparr = new byte[17];
			int printc = 0;
			int cc = 1;
			tmparr[0] = 0;

			int i = 0;
			while (i < len)
			{
				int matchpos = -1;
				int matchlen = 1;
				if ((i + 3) <= len)
				{
					// The first two terms are below 256 and the shifted one below 512, so the hash
					// fits the 512 chains.
					int hash = ((buffer[i]) ^ (buffer[i + 1] ^ ((byte)127)) ^ ((buffer[i + 2] ^ ((byte)255)) << 1));
					byte lastch = buffer[i + matchlen - 1];

					short matchptr = m_Head[hash];
					// Oldest to newest; since a tie in length replaces the best match, the nearest
					// wins.
					while (matchptr != _EMPTY)
					{
						// A better candidate must agree with the best one at index matchlen-1, so
						// that byte is checked first and counted as matching in the scan.
						if (m_Buffer[(matchptr + matchlen - 1) % 4096] == lastch)
						{
							int cmplen = 0;
							for (; (i + cmplen) < len && cmplen < 17 && ((matchptr + cmplen) % 4096) != ((m_Offset - 1) % 4096) && (cmplen == (matchlen - 1) || (m_Buffer[(matchptr + cmplen) % 4096] == buffer[i + cmplen])); cmplen++) ;

							if ((cmplen >= 3) && (cmplen >= matchlen))
							{
								matchpos = matchptr;
								matchlen = cmplen;
								lastch = m_Buffer[(matchptr + matchlen - 1) % 4096];

								if ((i + matchlen) == len)
									break;
							}
						}
						matchptr = m_Next[matchptr % 4096];
					}
				}

				if (matchpos==-1)
				{
					tmparr[cc] = buffer[i];
					cc++;
					printc++;
				}
				else
				{
					// m_Offset is absolute and matchpos a ring index, so the distance is kept
					// modulo 4096: 5000 and 900 give 4099, field 3, and the decoder's 5000 - 4 =
					// 4996 & 4095 is 900.
					ushort co = (ushort)((((m_Offset - matchpos - 1) << 4) & 0xFFF0) + ((matchlen - 3)&0xF));
					tmparr[cc] = (byte)(co & 0xFF);
					tmparr[cc + 1] = (byte)(co >> 8);
					tmparr[0] = (byte)(tmparr[0] | (1 << printc));
					printc++;
					cc += 2;
				}
				
				// Each new byte completes the three-byte window starting at helloc, which joins
				// the tail of its chain.
				for (int j = 0; j < matchlen; j++, m_Offset++)
				{
					int helloc = m_Offset - 2;
					// After a wrap, the window losing its third byte is the oldest of its chain,
					// so it leaves the head; its hash uses m_LastData and the not yet overwritten
					// slot at m_Offset.
					if (helloc >= 4096)
					{
						int hi = ((m_LastData[0]) ^ (m_LastData[1] ^ ((byte)127)) ^ ((m_Buffer[(helloc + 2) % 4096] ^ ((byte)255)) << 1));
						m_Head[hi] = m_Next[helloc % 4096];

						if (m_Tail[hi] == (helloc % 4096))
							m_Tail[hi] = _EMPTY;
					}
					

					m_LastData[0] = m_LastData[1];
					m_LastData[1] = m_Buffer[m_Offset % 4096];
					m_Buffer[m_Offset % 4096] = buffer[i];
					i++;


					if (helloc < 0) continue;

					int h = (m_Buffer[helloc % 4096] ^ (m_Buffer[(helloc + 1) % 4096] ^ ((byte)127)) ^ ((m_Buffer[(helloc + 2) % 4096] ^ ((byte)255)) << 1));
					if (m_Head[h] == _EMPTY)
					{
						m_Head[h] = m_Tail[h] = (short)(helloc % 4096);
					}
					else
					{
						m_Next[(int)m_Tail[h]] = (short)(helloc % 4096);
						m_Tail[h] = (short)(helloc % 4096);
					}
					m_Next[helloc % 4096] = _EMPTY;
				}

				if (printc == 8)
				{
					if (offset + cc >= (buff.Length - tmparr.Length - 1))
					{
						_encoded(buff, offset);
						offset = 0;
					}

					for (int j = 0; j < cc; j++)
						buff[offset + j] = tmparr[j];
					offset += cc;

					tmparr[0] = 0;
					printc = 0;
					cc = 1;
				}
			}


			// Sets the next control bit and writes 15, which LzDecoder reads as the end of the
			// group.
			if (printc != 0)
			{
				tmparr[0] = (byte)(tmparr[0] | (1 << printc));
				tmparr[cc] = 15;
				for (int j = 0; j < cc + 1; j++)
					buff[offset + j] = tmparr[j];
				offset += cc + 1;
			}

			if (offset > 0)
			{
				_encoded(buff, offset);
			}
		}
	}

	/// <summary>
	/// Compresses then masks outgoing bytes, unmasks then decompresses incoming ones, and gathers
	/// the result in m_RecvBuffer to cut into packets.
	/// </summary>
	private class LzCoder
	{
		int m_RecvBufferPos = 0;
		/// <summary>
		/// Stream positions that select each mask byte; Reset sets them to zero.
		/// </summary>
		int m_SendPos = 0;
		int m_RecvPos = 0;

		byte[] m_CipherKey = null;

		private Networks m_Networks = null;
		private byte[] m_RecvBuffer = new byte[1024];

		private LzDecoder m_Decoder = new LzDecoder();
		private LzEncoder m_Encoder = new LzEncoder();

		public LzCoder(Networks networks)
		{
			m_Networks = networks;

			Reset();
		}

		public void SetCipherKey(string key)
		{
			m_CipherKey = Encoding.UTF8.GetBytes(key);
		}

		public void Reset()
		{
			m_Encoder.Reset();
			m_Decoder.Reset();
			m_SendPos = 0;
			m_RecvPos = 0;
		}

		public void Send(byte[] ptr, int len)
		{
			m_Encoder.Encode(ptr, len, SendLZEncoded);
		}

		public int OnRecv(byte[] ptr, int offset, int len)
		{
			if (m_CipherKey != null)
			{
				byte[] _buffer = new byte[len];
				for (int i = 0; i < len; i++)
				{
					_buffer[i] = (byte)(ptr[offset + i] ^ GetMagicCode(m_RecvPos + i));
				}

				m_RecvPos += len;
				m_Decoder.Decode(_buffer, 0, len, RecvLZDecoded);
			}
			else
			{
				m_Decoder.Decode(ptr, offset, len, RecvLZDecoded);
			}

			return len;
		}

		private void SendLZEncoded(byte[] ptr, int len)
		{
			if (m_CipherKey != null)
			{
				byte[] _buffer = new byte[len];
				for (int i = 0; i < len; i++)
				{
					_buffer[i] = (byte)(((byte)ptr[i]) ^ GetMagicCode(m_SendPos + i));
				}

				m_SendPos += len;
				m_Networks.Send(_buffer, len);
			}
			else
			{
				m_Networks.Send(ptr, len);
			}
		}

		private void RecvLZDecoded(byte[] buff, int len)
		{
			RecvLZDecoded(buff, 0, len);
		}

		private void RecvLZDecoded(byte[] buff, int offset, int len)
		{
			// A block that doesn't fit is split to fill the buffer; the buffer doubles only when
			// full: with 1000 of 1024 used and 100 arriving, 24 are added and parsed, then 76 go
			// through again.
			if ((m_RecvBufferPos + len) > m_RecvBuffer.Length)
			{
				if (m_RecvBufferPos == m_RecvBuffer.Length)
				{
					Array.Resize(ref m_RecvBuffer, m_RecvBuffer.Length * 2);
					RecvLZDecoded(buff, offset, len);
				}
				else
				{
					int xn = m_RecvBuffer.Length - m_RecvBufferPos;
					RecvLZDecoded(buff, offset, xn);
					RecvLZDecoded(buff, offset + xn, len - xn);
				}
			}
			else
			{
				for (int i = 0; i < len; i++)
				{
					m_RecvBuffer[m_RecvBufferPos + i] = (byte)buff[offset + i];
				}
				int iEnd = ParsePacket(m_RecvBuffer, m_RecvBufferPos + len);

				if (iEnd <= 0)
				{
					m_RecvBufferPos += len;
					return;
				}
				// Bytes after the last whole packet move to the front.
				m_RecvBufferPos = (m_RecvBufferPos + len) - iEnd;
				for (int i = 0; i < m_RecvBufferPos; i++)
					m_RecvBuffer[i] = m_RecvBuffer[iEnd + i];
			}
		}

		private int ParsePacket(byte[] ptr, int len)
		{
			int index = 0;
			while (true)
			{
				int i = m_Networks.ParsePacket(ptr, index, len - index);
				if (i == 0)
					break;

				index += i;
			}

			return index;
		}

		/// <summary>
		/// The key indexes reach 79, so the key needs at least 80 bytes.
		/// </summary>
		byte GetMagicCode(int off)
		{
			return (byte)((byte)m_CipherKey[off % 80] ^ ((byte)m_CipherKey[(off / 17) % 55] << 1) ^ ((byte)m_CipherKey[(off / 150) % 41 + 30] << 1) ^ (byte)(m_CipherKey[(off / 17) % 40] >> 1));
		}

	}

	public delegate void OnPacket(Protocol.ReadStream stream);
	public delegate void OnDisconnected();

	/// <summary>
	/// In Connected and ConnectUDP, Update may parse and start a receive; _RecvWait means one is
	/// pending; DisconnectedSignal becomes Disconnected in Update.
	/// </summary>
	enum State
	{
		Standby,
		Connecting,
		Connected,
		Connected_RecvWait,
		ConnectUDP,
		ConnectUDP_RecvWait,
		Failed,
		Disconnected,
		DisconnectedSignal,
	}

	private State m_State = State.Standby;
	private Protocol m_Protocol;
	private int m_ServerVersion = 0;

	private Socket m_Socket;
	private byte[] m_RecvBuffer = new byte[1024 * 4];
	private byte[] m_SendBuffer = new byte[256];
	private int m_RecvSize = 0;
	private int m_RecvOff = 0;

	public OnPacket onPacket;
	public OnDisconnected onDisconnected;
	private IPEndPoint m_IPEndPoint = null;

	private LzCoder m_LZCoder = null;

	public int m_SendBytes = 0;
	public int m_RecvBytes = 0;

	public int Version { get { return m_Protocol.MaxVersion; } }
	public int ServerVerion { set { m_ServerVersion = value; } }

	public bool IsConnected()
	{
		if (m_State == State.Connected || m_State == State.Connected_RecvWait || m_State == State.ConnectUDP || m_State == State.ConnectUDP_RecvWait)
			return true;

		return false;
	}

	private void SetState(State state)
	{
		m_State = state;
	}

	public IPAddress[] GetHost(string ip)
	{
		List<IPAddress> result = new List<IPAddress>();
		try
		{
			IPHostEntry iphost = Dns.GetHostEntry(ip);
			foreach (IPAddress ipaddr in iphost.AddressList)
			{
				result.Add(ipaddr);
			}
		}
		catch (System.Exception e)
		{
			Debug.Log(e.ToString());
			return result.ToArray();
		}
		return result.ToArray();
	}

	public bool ConnectUDP(IPAddress address, ushort port)
	{
		m_IPEndPoint = new IPEndPoint(address, port);
		m_LZCoder = null;
		m_SendBufferPos = 0;
		SetState(State.ConnectUDP);
		m_Socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

		return true;
	}

	/// <summary>
	/// Waits frame by frame until the callback changes the state, or sets Failed after timeout
	/// seconds of real time.
	/// </summary>
	public IEnumerator ConnectTCP(IPAddress address, ushort port, float timeout = 2.0f)
	{
		if (m_Socket != null)
		{
			m_Socket.Disconnect(true);
			m_Socket.Close();
			m_Socket = null;
		}

		m_Socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
		SetState(State.Connecting);

		m_RecvSize = 0;
		m_RecvOff = 0;
		m_LZCoder = null;
		m_SendBufferPos = 0;

		IAsyncResult result = m_Socket.BeginConnect(new IPEndPoint(address, port),
			ar =>
			{
				try
				{
					Socket socket = (Socket)ar.AsyncState;
					socket.EndConnect(ar);

					// A late callback after a timeout or a newer connect must not change the
					// state.
					if (m_Socket == socket)
					{
						socket.NoDelay = true;
						SetState(State.Connected);
					}
				}
				catch (System.Exception)
				{
					Socket socket = (Socket)ar.AsyncState;
					if (m_Socket == socket)
					{
						m_Socket = null;
						SetState(State.Failed);
					}
				}
			},

			m_Socket);

		float waittime = Time.realtimeSinceStartup;
		while (m_State == State.Connecting)
		{
			if ((Time.realtimeSinceStartup - waittime) > timeout)
			{
				m_Socket = null;
				SetState(State.Failed);
				break;
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// onDisconnected is raised only by Update, not here.
	/// </summary>
	public void DisConnect()
	{
		if (m_Socket != null)
		{
			m_Socket.Disconnect(true);
			m_Socket.Close();
			m_Socket = null;

			SetState(State.Disconnected);
		}
	}

	public void SetProtocol(Protocol protocol)
	{
		m_Protocol = protocol;
	}

	/// <summary>
	/// A new LzCoder means windows and mask positions restart from zero.
	/// </summary>
	public void LZEnable(bool enable)
	{
		if (!enable)
		{
			m_LZCoder = null;
			return;
		}

		m_LZCoder = new LzCoder(this);

		m_LZCoder.SetCipherKey("PLACEHOLDER_CIPHER_KEY_012345678901234567890123456789012345678901234567890123456");
	}

	public Protocol.WriteStream CreateStream(string id)
	{
		return m_Protocol.CreateStream(id);
	}

	/// <summary>
	/// In other states the bytes are dropped.
	/// </summary>
	public void Send(byte[] packet, int len)
	{
		if (m_State == State.Connected || m_State == State.Connected_RecvWait)
		{
			m_Socket.BeginSend(packet, 0, len, SocketFlags.None,
				ar =>
				{
					Socket socket = (Socket)ar.AsyncState;
					socket.EndSend(ar);
				}, m_Socket);
		}
		else if (m_State == State.ConnectUDP || m_State == State.ConnectUDP_RecvWait)
		{
			m_Socket.SendTo(packet, len, SocketFlags.None, m_IPEndPoint);
		}
	}

	public bool Send(Protocol.WriteStream stream, int ver)
	{
		if (m_State == State.Connected || m_State == State.Connected_RecvWait || m_State == State.ConnectUDP || m_State == State.ConnectUDP_RecvWait)
		{
			byte[] buffer = stream.MakeStream(ver);
			// Flushing first keeps order: 200 batched plus 100 flushes the 200 and batches the
			// 100; a 300-byte stream is sent directly.
			if ((m_SendBufferPos + buffer.Length) > m_SendBuffer.Length)
				Flush();

			if ((m_SendBufferPos + buffer.Length) > m_SendBuffer.Length)
			{
				if (m_LZCoder != null)
				{
					m_LZCoder.Send(buffer, buffer.Length);
				}
				else
				{
					Send(buffer, buffer.Length);
				}
			}
			else
			{
				Array.Copy(buffer, 0, m_SendBuffer, m_SendBufferPos, buffer.Length);
				m_SendBufferPos += buffer.Length;
			}
			m_SendBytes += buffer.Length;
			return true;
		}
		return false;
	}

	private void ReceiveCompleteUDP(IAsyncResult ar)
	{
		try
		{
			if (m_Socket == null)
				return;

			// Each datagram replaces the buffer contents.
			m_RecvSize = m_Socket.EndReceive(ar);
			SetState(State.ConnectUDP);
		}
		catch (System.Exception )
		{
			Socket socket = (Socket)ar.AsyncState;
			if (socket != m_Socket)
				return;

			SetState(State.DisconnectedSignal);
		}
	}

	private void ReceiveComplete(IAsyncResult ar)
	{
		try
		{
			Socket socket = (Socket)ar.AsyncState;
			int result = socket.EndReceive(ar);

			if (socket != m_Socket)
				return;

			// A zero-byte read means the peer closed the connection.
			if (result == 0)
			{
				SetState(State.DisconnectedSignal);
			}
			else
			{
				m_RecvSize += result;
				m_RecvBytes += result;
				SetState((m_State == State.ConnectUDP_RecvWait) ? State.ConnectUDP : State.Connected);
			}
		}
		catch (System.Exception )
		{
			Socket socket = (Socket)ar.AsyncState;
			if (socket != m_Socket)
				return;

			SetState(State.DisconnectedSignal);
		}
	}

	/// <summary>
	/// With LZ the coder keeps partial packets itself, so all bytes count as consumed.
	/// </summary>
	int ParseData(byte[] buffer, int off, int len)
	{
		int iParseBytes = 0;
		while (iParseBytes < len)
		{
			if (m_LZCoder != null)
			{
				return iParseBytes + m_LZCoder.OnRecv(buffer, off + iParseBytes, len - iParseBytes);
			}
			else
			{
				int i = ParsePacket(buffer, off + iParseBytes, len - iParseBytes);
				if (i == 0)
					break;
				
				iParseBytes += i;
			}
		}
		return iParseBytes;
	}

	public int ParsePacket(byte[] buffer, int off, int len)
	{
		int iPacketSize = Protocol.ReadStream.GetSize(buffer, off, len);
		if (iPacketSize > 0 && iPacketSize <= len)
		{
			Protocol.ReadStream istream = new Protocol.ReadStream();
			// The server's version when set, else the protocol's highest.
			int ver = m_ServerVersion != 0 ? m_ServerVersion : Version;
			int i = istream.Open(buffer, off, iPacketSize, m_Protocol, ver);
			if (onPacket != null)
				onPacket(istream);

			return iPacketSize;
		}
		return 0;
	}

	int m_SendBufferPos = 0;

	public void Flush()
	{
		if (m_SendBufferPos > 0)
		{
			if (m_LZCoder != null)
			{
				m_LZCoder.Send(m_SendBuffer, m_SendBufferPos);
			}
			else
			{
				// The TCP send completes later, while m_SendBuffer is reused at once.
				byte[] packet = new byte[m_SendBufferPos];
				Array.Copy(m_SendBuffer, 0, packet, 0, m_SendBufferPos);
				Send(packet, m_SendBufferPos);
			}
			m_SendBufferPos = 0;
		}
	}

	public void Update()
	{
		if (m_State == State.DisconnectedSignal)
		{
			m_Socket = null;
			SetState(State.Disconnected);
			if (onDisconnected != null)
				onDisconnected();
		}

		Flush();

		if (m_State == State.Connected || m_State == State.ConnectUDP)
		{
			if (m_RecvSize > 0)
			{
				int i = ParseData(m_RecvBuffer, m_RecvOff, (m_RecvSize - m_RecvOff));
				m_RecvOff += i;

				if (m_RecvOff > 0)
				{
					if (m_RecvOff < m_RecvSize)
					{
						byte[] iTempArray = new byte[m_RecvSize - m_RecvOff];
						Array.Copy(m_RecvBuffer, m_RecvOff, iTempArray, 0, m_RecvSize - m_RecvOff);
						Array.Copy(iTempArray, 0, m_RecvBuffer, 0, m_RecvSize - m_RecvOff);
					}

					m_RecvSize -= m_RecvOff;
					m_RecvOff = 0;
				}
			}

			// onPacket handlers may have changed the connection, so the state is checked again.
			if (m_State != State.Connected && m_State != State.ConnectUDP)
				return;

			if (m_State == State.ConnectUDP)
			{
				m_RecvSize= m_RecvOff = 0;
				SetState(State.ConnectUDP_RecvWait);
				m_Socket.BeginReceive(m_RecvBuffer, m_RecvSize, m_RecvBuffer.Length - m_RecvSize, SocketFlags.None, new AsyncCallback(ReceiveCompleteUDP), m_Socket);
			}else
			{
				SetState(State.Connected_RecvWait);
				m_Socket.BeginReceive(m_RecvBuffer, m_RecvSize, m_RecvBuffer.Length - m_RecvSize, SocketFlags.None, new AsyncCallback(ReceiveComplete), m_Socket);
			}
		}
	}
}
