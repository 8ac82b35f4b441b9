// Stand-in for the game's server: one client's connection, framed and coded as the game's Networks
// does: Protocol frames, and from server_version 16 on the game's LZ coders with its XOR keystream.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;

namespace GameServer
{
	class Link
	{
		/// <summary>
		/// From this server_version on GameManager turns on Networks.LZEnable for the connection.
		/// </summary>
		public const int LZVersion = 16;

		// The keystream is the game's own: the coder that Networks.LZEnable makes, and its GetMagicCode.
		static readonly Func<int, byte> s_Magic = MagicCode();

		static Func<int, byte> MagicCode()
		{
			Networks	network	= new Networks();
			network.LZEnable(true);
			object		coder	= typeof(Networks).GetField("m_LZCoder", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(network);
			MethodInfo	magic	= coder.GetType().GetMethod("GetMagicCode", BindingFlags.NonPublic | BindingFlags.Instance);
			return (Func<int, byte>)Delegate.CreateDelegate(typeof(Func<int, byte>), coder, magic);
		}

		public readonly Socket Socket;
		readonly Protocol m_Protocol;
		readonly int m_Version;
		Networks.LzEncoder m_Encoder;
		Networks.LzDecoder m_Decoder;
		int m_SendPos;
		int m_RecvPos;
		bool m_ClientLZ;
		readonly List<byte> m_Raw = new List<byte>();
		readonly List<byte> m_Plain = new List<byte>();

		public Link(Socket socket, Protocol protocol, int version)
		{
			Socket = socket;
			m_Protocol = protocol;
			m_Version = version;
		}

		/// <summary>
		/// Called right after server_version is sent: everything after it is coded both ways.
		/// </summary>
		public void EnableLZ()
		{
			m_Encoder = new Networks.LzEncoder();
			m_Encoder.Reset();
			m_Decoder = new Networks.LzDecoder();
			m_Decoder.Reset();
		}

		public void Send(Protocol.WriteStream stream)
		{
			byte[] data = stream.MakeStream(m_Version);
			if (m_Encoder == null)
			{
				Write(data, data.Length);
				return;
			}
			m_Encoder.Encode(data, data.Length, (buff, len) =>
			{
				byte[] coded = new byte[len];
				for (int i = 0; i < len; i++)
					coded[i] = (byte)(buff[i] ^ s_Magic(m_SendPos + i));
				m_SendPos += len;
				Write(coded, len);
			});
		}

		void Write(byte[] data, int len)
		{
			try { Socket.Send(data, 0, len, SocketFlags.None); }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		/// <summary>
		/// Returns the whole messages the bytes complete. The client codes from the moment it reads
		/// server_version, so what it sent before that arrives plain: frames are read plain while they
		/// open as known messages, and coded from the first bytes that don't.
		/// </summary>
		public List<Protocol.ReadStream> Receive(byte[] data, int len)
		{
			List<Protocol.ReadStream> list = new List<Protocol.ReadStream>();
			if (m_ClientLZ)
			{
				Decode(data, 0, len);
			}
			else
			{
				m_Raw.AddRange(new ArraySegment<byte>(data, 0, len));
				byte[] raw = m_Raw.ToArray();
				int off = 0;
				while (off < raw.Length)
				{
					int size = Protocol.ReadStream.GetSize(raw, off, raw.Length - off);
					if (m_Decoder != null && IsPlain(raw, off, size) == false)
					{
						m_ClientLZ = true;
						Decode(raw, off, raw.Length - off);
						off = raw.Length;
						break;
					}
					if (size == 0 || size > raw.Length - off)
						break;
					Open(raw, off, size, list);
					off += size;
				}
				m_Raw.RemoveRange(0, off);
			}

			byte[] plain = m_Plain.ToArray();
			int pos = 0;
			while (pos < plain.Length)
			{
				int size = Protocol.ReadStream.GetSize(plain, pos, plain.Length - pos);
				if (size == 0 || size > plain.Length - pos)
					break;
				Open(plain, pos, size, list);
				pos += size;
			}
			m_Plain.RemoveRange(0, pos);
			return list;
		}

		void Open(byte[] data, int off, int size, List<Protocol.ReadStream> list)
		{
			Protocol.ReadStream stream = new Protocol.ReadStream();
			if (stream.Open(data, off, size, m_Protocol, m_Version) != 0)
				list.Add(stream);
		}

		void Decode(byte[] data, int off, int len)
		{
			byte[] plain = new byte[len];
			for (int i = 0; i < len; i++)
				plain[i] = (byte)(data[off + i] ^ s_Magic(m_RecvPos + i));
			m_RecvPos += len;
			m_Decoder.Decode(plain, 0, len, (buff, o, n) => m_Plain.AddRange(new ArraySegment<byte>(buff, o, n)));
		}

		/// <summary>
		/// A plain frame: its length, then a known code, then fields that fill it exactly. While a
		/// frame is incomplete it counts as plain if what has come so far fits one.
		/// </summary>
		bool IsPlain(byte[] data, int off, int size)
		{
			int left = data.Length - off;
			int lenbytes = Varint(data, off, left, out ulong body);
			if (lenbytes == 0)
				return left < 5;
			int codebytes = Varint(data, off + lenbytes, left - lenbytes, out ulong code);
			if (codebytes == 0)
				return left - lenbytes < 5;
			if (m_Protocol.Find((int)code) == null)
				return false;
			if (size > left)
				return true;
			return new Protocol.ReadStream().Open(data, off, size, m_Protocol, m_Version) == off + size;
		}

		static int Varint(byte[] data, int off, int len, out ulong value)
		{
			value = 0;
			for (int i = 0; i < len && i < 10; i++)
			{
				value |= (ulong)(data[off + i] & 0x7F) << (i * 7);
				if ((data[off + i] & 0x80) == 0)
					return i + 1;
			}
			return 0;
		}
	}
}
