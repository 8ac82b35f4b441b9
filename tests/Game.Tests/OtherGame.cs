using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Loader;

// A second game in the same test, started by host/ as the first: host/, the game and the engine stand-in loaded
// again in an assembly load context of their own, so that it has statics of its own (its GameManager, SPManager and
// frame loop), with a data folder of its own, so that it has its own device id and guest account. Its buttons are
// pressed through reflection, as a player's taps would press them.
public sealed class OtherGame : IDisposable
{
	sealed class Context : AssemblyLoadContext
	{
		public Context() : base("other game", true) { }

		protected override Assembly Load(AssemblyName name)
		{
			return (name.Name == "Host" || name.Name == "Game" || name.Name == "UnityEngine")
				? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
		}
	}

	readonly Context m_Context = new Context();
	readonly string m_Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	public readonly List<string> Exceptions = new List<string>();

	public OtherGame(int port)
	{
		foreach (string name in new[] { "UnityEngine", "Game", "Host" }) m_Context.LoadFromAssemblyName(new AssemblyName(name));
		// Its console's exceptions, as World records the first game's.
		EventInfo log = Type("UnityEngine.Application").GetEvent("logMessageReceived");
		ParameterExpression[] args = log.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
		log.AddEventHandler(null, Expression.Lambda(log.EventHandlerType, Expression.Call(Expression.Constant(this), typeof(OtherGame).GetMethod(nameof(Record),
			BindingFlags.NonPublic | BindingFlags.Instance), args[0], args[1], Expression.Convert(args[2], typeof(int))), args).Compile());
		Call("Host", "Start", "127.0.0.1", (ushort)port);
	}

	void Record(string message, string stack, int type)
	{
		if (type == 4) Exceptions.Add(message + "\n" + stack);
	}

	public Type Type(string name)
	{
		return m_Context.Assemblies.Select(a => a.GetType(name)).First(t => t != null);
	}

	// Runs the action with this game's data folder, as its PlayerPrefs and device id are read from there.
	public void In(Action action)
	{
		string was = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", m_Data);
		try { action(); }
		finally { Environment.SetEnvironmentVariable("GAME_DATA_PATH", was); }
	}

	// A static method or property of the game's.
	public dynamic Call(string type, string name, params object[] args)
	{
		object result = null;
		MethodInfo method = Type(type).GetMethod(name, BindingFlags.Public | BindingFlags.Static);
		In(() => result = method != null ? method.Invoke(null, args.Concat(method.GetParameters().Skip(args.Length).Select(p => p.DefaultValue)).ToArray())
			: Type(type).GetProperty(name).GetValue(null));
		return result;
	}

	public dynamic Enum(string type, int value) { return System.Enum.ToObject(Type(type), value); }

	// One frame of this game, run in real time.
	public void Frame() { Call("Host", "Run", 0.001f); }

	public dynamic Game { get { return Call("GameManager", "Instance"); } }

	// A screen of this game, open or not, as its SPManager holds it.
	public dynamic Screen(string name)
	{
		return ((IEnumerable<object>)Call("SPManager", "Instance").Scenes).First(s => s.GetType().Name == name);
	}

	public bool IsActive(string screen) { return Call("SPManager", "Instance").IsActive(screen); }

	public void Dispose()
	{
		m_Context.Unload();
	}
}
