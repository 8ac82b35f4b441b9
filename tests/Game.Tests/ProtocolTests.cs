using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Protocol;

public class ProtocolTests
{
	static _ELEMENT E(string id, _ELEMENT._TYPE type, int version = 0, _VALUE def = null)
	{
		return new _ELEMENT { id = id, type = type, version = version, value = new[] { def ?? new _VALUE { sv = "", iv = 0 } } };
	}

	static Protocol Make(params _ELEMENT[] elements)
	{
		Protocol p = ScriptableObject.CreateInstance<Protocol>();
		p.m_ProtocolList.Add(new _PROTOCOL { code = 7, code_text = "msg", element = elements });
		p.Init();
		return p;
	}

	static ReadStream RoundTrip(Protocol p, WriteStream w, int ver)
	{
		byte[] data = w.MakeStream(ver);
		ReadStream r = new ReadStream();
		Assert.Equal(data.Length, r.Open(data, 0, data.Length, p, ver));
		Assert.Equal(7, r.GetID());
		return r;
	}

	[Fact]
	public void WrittenValuesReadBack()
	{
		Protocol p = Make(E("a", _ELEMENT._TYPE._BOOL), E("b", _ELEMENT._TYPE._BOOL), E("n", _ELEMENT._TYPE._INT4),
			E("i", _ELEMENT._TYPE._INT32), E("c", _ELEMENT._TYPE._BOOL), E("f", _ELEMENT._TYPE._FLOAT),
			E("big", _ELEMENT._TYPE._INT64, 0, new _VALUE { iv64 = -5000000000 }), E("bin", _ELEMENT._TYPE._BINARY_ARRAY, 0, new _VALUE { barr = new byte[] { 1, 0, 255 } }),
			E("s", _ELEMENT._TYPE._STRING), E("arr", _ELEMENT._TYPE._INT32_ARRAY));
		WriteStream w = p.CreateStream("msg");
		w.Write("a", true); w.Write("b", false); w.Write("n", 13); w.Write("i", -300); w.Write("c", true);
		w.Write("f", 1.5f); w.Write("s", "로봇 nick"); w.Write("arr", new[] { 0, -1, 70000 });

		ReadStream r = RoundTrip(p, w, p.MaxVersion);
		Assert.True(r.GetBool("a"));
		Assert.False(r.GetBool("b"));
		Assert.Equal(13, r.GetInt("n"));
		Assert.Equal(-300, r.GetInt("i"));
		Assert.True(r.GetBool("c"));
		Assert.Equal(1.5f, r.GetFloat("f"));
		Assert.Equal("로봇 nick", r.GetString("s"));
		Assert.Equal(new[] { 0, -1, 70000 }, r.GetIntArray("arr"));
		// No Write takes a long or bytes, so these go out as their defaults.
		Assert.Equal(-5000000000, r.GetInt64("big"));
		Assert.Equal(new byte[] { 1, 0, 255 }, r.GetBytes("bin"));

		// An unsigned field goes out as a plain varint of the int written: 300 is 0xAC 0x02.
		WriteStream u = Make(E("u", _ELEMENT._TYPE._UINT32)).CreateStream("msg");
		u.Write("u", 300);
		Assert.Equal(new byte[] { 3, 7, 0xAC, 0x02 }, u.MakeStream(0));
	}

	[Fact]
	public void FieldAboveTheStreamVersionIsSkippedAndReadsAsDefault()
	{
		Protocol p = Make(E("old", _ELEMENT._TYPE._INT32), E("new", _ELEMENT._TYPE._INT32, 3, new _VALUE { iv = 42 }));
		WriteStream w = p.CreateStream("msg");
		w.Write("old", 5); w.Write("new", 9);

		ReadStream r = RoundTrip(p, w, 2);
		Assert.Equal(5, r.GetInt("old"));
		Assert.Equal(42, r.GetInt("new"));
		Assert.Equal(9, RoundTrip(p, w, 3).GetInt("new"));
	}

	[Fact]
	public void IncompleteOrUnknownFramesAreRefused()
	{
		Protocol p = Make(E("i", _ELEMENT._TYPE._INT32));
		Assert.Null(p.CreateStream("nope"));
		Assert.Equal(0, ReadStream.GetSize(new byte[] { 0x80 }, 0, 1));
		Assert.Equal(0, ReadStream.GetSize(new byte[0], 0, 0));
		Assert.Equal(4, ReadStream.GetSize(new byte[] { 3, 7, 0, 0 }, 0, 4));

		byte[] unknown = { 2, 9, 0 };
		Assert.Equal(0, new ReadStream().Open(unknown, 0, unknown.Length, p, 0));
	}
}
