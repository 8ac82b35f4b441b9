// Stand-in for the game's server: listens on 127.0.0.1, speaks the game's own protocol asset, keeps
// its accounts in memory and answers each request from the request and what it holds. A test can
// Start it on a free port (0) and Stop it in-process; call Start outside the frame loop (it loads the
// protocol asset and the game's TableManager on the calling thread).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>GameMain.m_Port.</summary>
		public const int DefaultPort = 10202;

		/// <summary>The server_version sent on connect; -1 takes the protocol asset's version.</summary>
		public int Version = -1;
		/// <summary>The server's own rules, which the game's tables don't name.</summary>
		public int StartGold = 1000;
		public int GatherGold = 100;
		public int GatherCooltime = 3600;
		public int RouletteCooltime = 4 * 3600;
		public int KillGold = 10;
		public int MinimumPlayers = 1;
		public float MatchCountdown = 5f;
		public float RankingInterval = 3f;
		public int SurvivalOpencycle = 3600;
		public int SurvivalActivetime = 3600;
		public int LastmanOpencycle = 3600;
		public int LastmanActivetime = 3600;
		public int RankRefreshSeconds = 600;
		public int RankSeasonSeconds = 7 * 86400;
		/// <summary>set_environment_value: packagesale, UnityAd_Proportion.</summary>
		public int[] Environment = new int[] { 0, 0 };
		public int MessageLog = 100000;
		public Action<string> Log;

		readonly object m_Lock = new object();
		Protocol m_Protocol;
		TableManager m_Table;
		TcpListener m_Listener;
		readonly List<Session> m_Sessions = new List<Session>();
		readonly List<Account> m_Accounts = new List<Account>();
		readonly List<Message> m_Received = new List<Message>();
		readonly List<Message> m_Sent = new List<Message>();
		readonly System.Random m_Random = new System.Random();
		DateTime m_Pivot;
		int m_NextSession;
		int m_NextUser = 1000;
		int m_Orders;

		public int Port { get; private set; }
		public List<Account> Accounts { get { lock (m_Lock) return new List<Account>(m_Accounts); } }
		public List<Message> Received { get { lock (m_Lock) return new List<Message>(m_Received); } }
		public List<Message> Sent { get { lock (m_Lock) return new List<Message>(m_Sent); } }

		public Account FindAccount(string authid)
		{
			lock (m_Lock)
				return m_Accounts.Find(a => a.AuthId == authid);
		}

		/// <summary>Returns the bound port; port 0 takes a free one.</summary>
		public int Start(int port = 0)
		{
			Protocol protocol = Resources.Load("protocol") as Protocol;
			protocol.Init();
			m_Protocol = protocol;
			if (Version < 0)
				Version = protocol.MaxVersion;
			m_Table = TableManager.Instance;
			m_Pivot = DateTime.Now;

			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
			Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
			new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" }.Start();
			return Port;
		}

		public void Stop()
		{
			lock (m_Lock)
			{
				m_Listener?.Stop();
				foreach (Session s in m_Sessions.ToArray())
				{
					s.Room?.Timer?.Dispose();
					s.Link.Socket.Close();
				}
			}
		}

		void AcceptLoop()
		{
			while (true)
			{
				Socket socket;
				try { socket = m_Listener.AcceptSocket(); }
				catch (Exception) { return; }
				socket.NoDelay = true;
				Session s;
				lock (m_Lock)
				{
					s = new Session { Id = ++m_NextSession, Link = new Link(socket, m_Protocol, Version) };
					m_Sessions.Add(s);
					Log?.Invoke("connect #" + s.Id);
					Send(s, "server_version", "ver", Version);
					if (Version >= Link.LZVersion)
						s.Link.EnableLZ();
				}
				new Thread(() => ReadLoop(s)) { IsBackground = true, Name = "GameServer #" + s.Id }.Start();
			}
		}

		void ReadLoop(Session s)
		{
			byte[] buffer = new byte[4096];
			while (true)
			{
				int len;
				try { len = s.Link.Socket.Receive(buffer); }
				catch (Exception) { len = 0; }
				if (len <= 0)
					break;
				lock (m_Lock)
				{
					foreach (Protocol.ReadStream stream in s.Link.Receive(buffer, len))
					{
						try { Handle(s, stream); }
						catch (Exception e) { Log?.Invoke("#" + s.Id + " " + e); }
					}
				}
			}
			lock (m_Lock)
			{
				Log?.Invoke("disconnect #" + s.Id);
				LeaveMatch(s, false);
				m_Sessions.Remove(s);
			}
			s.Link.Socket.Close();
		}

		/// <summary>Sends one message; values come as name, value pairs.</summary>
		void Send(Session s, string id, params object[] fields)
		{
			Protocol.WriteStream stream = m_Protocol.CreateStream(id);
			if (stream == null)
			{
				Log?.Invoke("protocol asset has no " + id);
				return;
			}
			for (int i = 0; i + 1 < fields.Length; i += 2)
			{
				string name = (string)fields[i];
				switch (fields[i + 1])
				{
				case int v:		stream.Write(name, v);	break;
				case bool v:	stream.Write(name, v);	break;
				case float v:	stream.Write(name, v);	break;
				case string v:	stream.Write(name, v);	break;
				case int[] v:	stream.Write(name, v);	break;
				}
			}
			s.Link.Send(stream);
			Keep(m_Sent, new Message { Session = s.Id, Account = s.Account, Id = id });
		}

		/// <summary>The logs keep at most the last MessageLog messages, dropping the oldest tenth when full.</summary>
		void Keep(List<Message> log, Message message)
		{
			if (log.Count >= MessageLog)
				log.RemoveRange(0, Math.Min(log.Count, Math.Max(1, MessageLog / 10)));
			log.Add(message);
		}

		void Handle(Session s, Protocol.ReadStream r)
		{
			string id = m_Protocol.Find(r.GetID()).code_text;
			Keep(m_Received, new Message { Session = s.Id, Account = s.Account, Id = id, Stream = r });
			switch (id)
			{
			case "create_account":			CreateAccount(s, r);	return;
			case "login_account":			LoginAccount(s, r);		return;
			case "platform_information":
				s.Platform	= r.GetInt("platform");
				s.BuildCode	= r.GetInt("buildcode");
				return;
			case "ping":					Send(s, "pong");		return;
			case "keepalive":
			case "pong":
				return;
			}
			if (s.Account == null)
			{
				Log?.Invoke("#" + s.Id + " " + id + " before login, dropped");
				return;
			}
			// What neither handles (drone, bunker, zone states, ...) is only kept in Received.
			if (HandleLobby(s, id, r) == false)
				HandleMatch(s, id, r);
		}

		GameData.Robot Robot(int id)
		{
			try { return m_Table.GetRobot(id); }
			catch (KeyNotFoundException) { return null; }
		}

		float Const(string id)
		{
			return m_Table.GetConst(id).value;
		}

		static int Seconds(DateTime until)
		{
			return Math.Max(0, (int)Math.Ceiling((until - DateTime.Now).TotalSeconds));
		}
	}
}
